// Stand-in for the device library's group-values services (factory settings, macro configurations): the device's
// part of DeviceBrick.ApplyFactorySettings / ApplyMacroConfigurations, run once per root group of the hierarchy.
using System.Collections.Generic;
using System.Xml;
using Devices.Simulation;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using RENLAVO.SysDev.Architecture;

namespace Devices.Services
{
    /// <summary>
    /// Sets the parameters of the selected groups of a group hierarchy to the values the device's parameters model gives
    /// for them. Arguments: (IDeviceBrick device, bool isOnline, string groupXml, string modelVersion), groupXml being a
    /// root <c>&lt;Group groupId selected&gt;</c> element of a DeviceGroupHierarchy document with its subgroups. Each
    /// selected group's parameters (its ParameterRefs) get the values of the group's attributes of the same ids; the other
    /// groups are left as they are. Online, each value is first written to the device's drive and kept only when the
    /// drive takes it. Answers <c>{ bool success }</c>: false when the group is unknown or a drive write failed.
    /// </summary>
    public abstract class GroupValuesService : DeviceServiceBase
    {
        private const string ValueAttributeId = "Value";

        /// <summary>Creates the service for the owning device.</summary>
        protected GroupValuesService(string serviceId, IDeviceBrick device)
            : base(serviceId, device)
        {
        }

        /// <summary>Applies the selected groups of the hierarchy to the device given as first argument.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            IDeviceBrick target = TopologyDrives.Subject(arguments, Device);
            bool isOnline = arguments.Length > 1 && arguments[1] is bool && (bool)arguments[1];
            XmlElement groupElement = ReadArguments(arguments.Length > 2 ? new[] { arguments[2] } : null, "Group");
            IGroup group = groupElement != null ? FindRootGroup(target, groupElement.GetAttribute("groupId")) : null;
            if (group == null)
            {
                return new object[] { false };
            }

            SimulatedDrive drive = isOnline ? TopologyDrives.DriveOf(target, TopologyDrives.Answering(Device)) : null;
            return new object[] { Apply(target, groupElement, group, isOnline, drive) };
        }

        private static bool Apply(IDeviceBrick target, XmlElement groupElement, IGroup group, bool isOnline, SimulatedDrive drive)
        {
            bool success = true;
            string selected = groupElement.GetAttribute("selected").Trim();
            if (selected == "true" || selected == "1")
            {
                foreach (IParameter parameter in group.GetParameters())
                {
                    IAttribute value = group.GetAttribute(parameter.Id);
                    IAttribute parameterValue = parameter.GetAttribute(ValueAttributeId);
                    if (value == null || parameterValue == null)
                    {
                        continue;
                    }
                    if (isOnline && (drive == null || !drive.WriteParameter(parameter.Id, value.AsString())))
                    {
                        success = false;
                        continue;
                    }
                    parameterValue.ChangeFromString(target, value.AsString());
                }
            }

            foreach (XmlElement subElement in groupElement.SelectNodes("Group"))
            {
                IGroup subgroup = FindSubgroup(group, subElement.GetAttribute("groupId"));
                success = (subgroup != null && Apply(target, subElement, subgroup, isOnline, drive)) && success;
            }
            return success;
        }

        private static IGroup FindRootGroup(IDeviceBrick target, string groupId)
        {
            if (target.ParametersManager == null)
            {
                return null;
            }
            foreach (IModel model in target.ParametersManager.GetModels())
            {
                IGroup group = model.GetGroup(groupId);
                if (group != null && group.IsRoot)
                {
                    return group;
                }
            }
            return null;
        }

        private static IGroup FindSubgroup(IGroup group, string groupId)
        {
            foreach (IGroup subgroup in group.GetSubgroups())
            {
                if (subgroup.Id == groupId)
                {
                    return subgroup;
                }
            }
            return null;
        }
    }
}
