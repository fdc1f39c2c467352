// Stand-in for the host parameters manager's services (ParametersManager.Services): the "ParametersManagerServices"
// synchronous service and the kinds of request it answers.
using System;
using System.Globalization;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Services
{
    /// <summary>
    /// Requests of the ParametersManagerServices service (first argument).
    /// </summary>
    public enum PMServicesType
    {
        /// <summary>Arguments: (GetAttributeDisplayModeValue, IAttribute) → { string }.</summary>
        GetAttributeDisplayModeValue
    }

    /// <summary>
    /// Service "ParametersManagerServices". GetAttributeDisplayModeValue returns the displayed value of an attribute in
    /// the display mode named by its property "DisplayMode": "Hexadecimal" (integers as 0x..), "Binary" (integers as 0b..),
    /// otherwise the attribute's AsDisplayedValue(); a property "Unit" is appended after a space.
    /// </summary>
    public class ParametersManagerServices : SynchronousService
    {
        /// <summary>Id of the service.</summary>
        public const string ServiceId = "ParametersManagerServices";

        /// <summary>Creates the service for an owner.</summary>
        public ParametersManagerServices(IServiceOwner serviceOwner)
            : base(ServiceId, serviceOwner)
        {
        }

        /// <inheritdoc />
        protected override object[] DoExecute(params object[] arguments)
        {
            if (arguments == null || arguments.Length < 1 || !(arguments[0] is PMServicesType))
            {
                throw new ArgumentException(ServiceId + ": the first argument must be a PMServicesType");
            }
            switch ((PMServicesType)arguments[0])
            {
                case PMServicesType.GetAttributeDisplayModeValue:
                    IAttribute attribute = arguments.Length > 1 ? arguments[1] as IAttribute : null;
                    if (attribute == null)
                    {
                        throw new ArgumentException(ServiceId + ": GetAttributeDisplayModeValue needs an IAttribute");
                    }
                    return new object[] { GetDisplayModeValue(attribute) };
                default:
                    throw new ArgumentException(ServiceId + ": unknown request " + arguments[0]);
            }
        }

        private static string GetDisplayModeValue(IAttribute attribute)
        {
            IExtendedAttribute extended = attribute as IExtendedAttribute;
            IAttribute mode = extended != null ? extended.GetProperty("DisplayMode") : null;
            IAttribute unit = extended != null ? extended.GetProperty("Unit") : null;
            string value = attribute.AsDisplayedValue();
            ulong number = 0;
            bool isInteger = !(attribute is IEnumAttribute) &&
                             ulong.TryParse(attribute.AsString(), NumberStyles.None, CultureInfo.InvariantCulture, out number);
            if (mode != null && isInteger)
            {
                string m = mode.AsString();
                if (string.Equals(m, "Hexadecimal", StringComparison.OrdinalIgnoreCase))
                {
                    value = "0x" + number.ToString("X", CultureInfo.InvariantCulture);
                }
                else if (string.Equals(m, "Binary", StringComparison.OrdinalIgnoreCase))
                {
                    value = "0b" + Convert.ToString((long)number, 2);
                }
            }
            if (unit != null && unit.AsString().Length > 0)
            {
                value = value + " " + unit.AsString();
            }
            return value;
        }
    }
}
