// Stand-in for the host group-hierarchy tool library's data provider contracts (GroupHierarchyTools.Tools): what a
// device gives the hierarchy views (labels and their changes) and how the views find a device's provider.
namespace GroupHierarchyTools.Tools
{
    /// <summary>
    /// Called when a label of a device of a hierarchy changes.
    /// </summary>
    /// <param name="deviceId">Id of the device.</param>
    /// <param name="labelId">Id of the label.</param>
    /// <param name="labelValue">New text of the label.</param>
    public delegate void HierarchyLabelValueChangedDelegate(string deviceId, string labelId, string labelValue);

    /// <summary>
    /// Data of one device of a hierarchy: its labels and their changes.
    /// </summary>
    public interface IHierarchyDeviceDataProvider
    {
        /// <summary>Text of a label (a label id is a parameters manager path); null when unknown.</summary>
        string GetLabel(string labelId);

        /// <summary>Calls <paramref name="labelValueChangedDelegate"/> each time the label changes.</summary>
        void SubscribeToLabelValueChanged(string labelId, HierarchyLabelValueChangedDelegate labelValueChangedDelegate);

        /// <summary>Drops every subscription.</summary>
        void Release();
    }

    /// <summary>
    /// Finds the data provider of a device of a hierarchy.
    /// </summary>
    public interface IHierarchyDeviceDataProvidersProvider
    {
    }
}
