// Stand-in for the host parameters manager's configuration copier (ParametersManager.Tools.ModelCopier).
using System;
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Tools
{
    /// <summary>
    /// Copies the values of a configuration tree into another one. The ids of the source's sub-configurations, parameters
    /// and attributes are matched in the destination after replacing SourceKeyword by DestinationKeyword
    /// (e.g. "1_Current" → "1_New"), falling back to the same id. A source sub-configuration or parameter with no match is
    /// created in the destination as a copy, renamed the same way. Values are copied through ChangeFromString, so the
    /// destination's subscribers are told of each change (sender: the copier).
    /// </summary>
    public class ModelCopier
    {
        /// <summary>Keyword of the source ids (e.g. "Current").</summary>
        public string SourceKeyword { get; set; }

        /// <summary>Keyword replacing SourceKeyword in the destination ids (e.g. "New").</summary>
        public string DestinationKeyword { get; set; }

        /// <summary>Copies source into destination, recursively.</summary>
        public void CopyConfiguration(IConfiguration source, IConfiguration destination)
        {
            if (source == null || destination == null)
            {
                throw new ArgumentNullException(source == null ? "source" : "destination");
            }
            CopyAttributes(source.GetAttributes(), destination.GetAttribute);

            Configuration destinationConfiguration = destination as Configuration;
            foreach (IParameter parameter in source.GetParameters())
            {
                IParameter target = destination.GetParameter(Rename(parameter.Id)) ?? destination.GetParameter(parameter.Id);
                if (target == null && destinationConfiguration != null && parameter is Parameter)
                {
                    target = destinationConfiguration.AddParameter(RenamedCopy((Parameter)parameter));
                }
                if (target != null)
                {
                    CopyAttributes(parameter.GetAttributes(), target.GetAttribute);
                }
            }

            foreach (IConfiguration sub in source.GetSubConfigurations())
            {
                IConfiguration target = destination.GetSubConfiguration(Rename(sub.Id)) ?? destination.GetSubConfiguration(sub.Id);
                if (target == null && destinationConfiguration != null && sub is Configuration)
                {
                    target = destinationConfiguration.AddSubConfiguration(((Configuration)sub).Clone(Rename(sub.Id), Rename));
                }
                if (target != null)
                {
                    CopyConfiguration(sub, target);
                }
            }
        }

        private void CopyAttributes(Dictionary<string, IExtendedAttribute> sourceAttributes, Func<string, IExtendedAttribute> findInDestination)
        {
            foreach (KeyValuePair<string, IExtendedAttribute> entry in sourceAttributes)
            {
                IExtendedAttribute target = findInDestination(Rename(entry.Key)) ?? findInDestination(entry.Key);
                if (target != null && !ReferenceEquals(target, entry.Value))
                {
                    target.ChangeFromString(this, entry.Value.AsString());
                }
            }
        }

        private Parameter RenamedCopy(Parameter parameter)
        {
            Parameter copy = new Parameter(Rename(parameter.Id), parameter.Persisted);
            foreach (AttributeBase attribute in parameter.GetAttributeList())
            {
                copy.AddAttribute(attribute.Clone(attribute.Id));
            }
            return copy;
        }

        private string Rename(string id)
        {
            if (string.IsNullOrEmpty(SourceKeyword) || id == null)
            {
                return id;
            }
            return id.Replace(SourceKeyword, DestinationKeyword ?? string.Empty);
        }
    }
}
