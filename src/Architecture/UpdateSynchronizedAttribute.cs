using System;
using System.Collections.Generic;
using System.Globalization;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace RENLAVO.SysDev.Architecture
{
    /// <summary>
    /// Keeps one parameter synchronized with the connected device: writes an edited value to the device, or reads the
    /// value of the device into the parameters manager. Each operation is meant to run on its own thread
    /// (<see cref="ExecuteWriteParam"/> and <see cref="ExecuteReadParam"/> are ThreadStart methods).
    /// </summary>
    /// <remarks>
    /// The exchange goes through the communication service of the device's protocols manager:
    /// "ReadParameter" (parameterId, slotId) gives { bool success, string value };
    /// "WriteParameter" (parameterId, value, slotId) gives { bool success }.
    /// </remarks>
    public class UpdateSynchronizedAttribute
    {
        #region Constants

        /// <summary>
        /// Id of the service reading a parameter from the device.
        /// </summary>
        public const string _ReadParameterServiceId = "ReadParameter";

        /// <summary>
        /// Id of the service writing a parameter to the device.
        /// </summary>
        public const string _WriteParameterServiceId = "WriteParameter";

        private const string _ValueAttributeId = "Value";
        private const string _ErrorMsgWriteFailed = "The value '{0}' of the parameter '{1}' could not be written to the device '{2}'.";
        private const string _ErrorMsgReadFailed = "The parameter '{0}' could not be read from the device '{1}'.";

        #endregion

        #region Private fields

        private readonly IParameter parameter;
        private readonly IKernel kernel;
        private readonly DeviceBrick owner;

        #endregion

        #region Construction

        /// <summary>
        /// Prepares the synchronization of a parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="kernel">The kernel (to report errors).</param>
        /// <param name="owner">The device brick owning the parameter, or the system device brick (the device owning the
        /// parameter is then searched among its sub devices).</param>
        public UpdateSynchronizedAttribute(IParameter parameter, IKernel kernel, DeviceBrick owner)
        {
            this.parameter = parameter;
            this.kernel = kernel;
            this.owner = owner;
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Writes the current value of the parameter to the device; a refusal is reported.
        /// </summary>
        public void ExecuteWriteParam()
        {
            // With no parameter or no "Value" attribute, the method returns silently, without a
            // warning and without calling the device.
            IAttribute valueAttribute = GetValueAttribute();
            if (valueAttribute == null)
            {
                return;
            }
            // If neither the owner nor any sub device holds the parameter, the service is called
            // on the owner itself.
            IDeviceBrick device = FindParameterDevice(owner) ?? owner;
            string value = valueAttribute.AsString();
            object[] results = device.ProtocolsManager.ExecuteCommunicationService(_WriteParameterServiceId, parameter.Id, value, device.SlotId);
            if (!Succeeded(results))
            {
                // A refused write is only reported. The local value is kept, so it can differ from
                // the device afterwards.
                NotifyWarning(string.Format(CultureInfo.InvariantCulture, _ErrorMsgWriteFailed, value, parameter.Id, device.DeviceId));
            }
        }

        /// <summary>
        /// Reads the value of the parameter from the device and updates the parameters manager with it.
        /// </summary>
        public void ExecuteReadParam()
        {
            IAttribute valueAttribute = GetValueAttribute();
            if (valueAttribute == null)
            {
                return;
            }
            // The holder is searched again on each call, so topology changes between calls are
            // taken into account.
            IDeviceBrick device = FindParameterDevice(owner) ?? owner;
            object[] results = device.ProtocolsManager.ExecuteCommunicationService(_ReadParameterServiceId, parameter.Id, device.SlotId);
            if (!Succeeded(results))
            {
                // On failure, the parameters manager keeps its current value.
                NotifyWarning(string.Format(CultureInfo.InvariantCulture, _ErrorMsgReadFailed, parameter.Id, device.DeviceId));
                return;
            }
            string deviceValue = Convert.ToString(results[1], CultureInfo.InvariantCulture);
            // The value is changed only when the device differs, so an already matching value is
            // not changed again.
            if (deviceValue != valueAttribute.AsString())
            {
                // The owner brick is passed as the origin of the change, even when the parameter
                // was found in a sub device.
                valueAttribute.ChangeFromString(owner, deviceValue);
            }
        }

        #endregion

        #region Private methods

        private IAttribute GetValueAttribute()
        {
            return (parameter != null) ? parameter.GetAttribute(_ValueAttributeId) : null;
        }

        private static bool Succeeded(object[] results)
        {
            // A null or empty result, or a first entry that is not a bool, counts as failure, so
            // it is reported instead of throwing.
            return (results != null) && (results.Length > 0) && (results[0] is bool) && (bool)results[0];
        }

        /// <summary>
        /// Gets the device whose parameters manager holds the parameter: the device or one of its sub devices (null
        /// when none of them holds it).
        /// </summary>
        private IDeviceBrick FindParameterDevice(IDeviceBrick device)
        {
            // The search is depth-first. The device itself comes before its sub devices, and the
            // first match in the order of SubDevices.Values wins.
            if ((device.ParametersManager != null) && HoldsParameter(device.ParametersManager.GetModels()))
            {
                return device;
            }
            if (device.SubDevices != null)
            {
                foreach (IDeviceBrick subDevice in device.SubDevices.Values)
                {
                    IDeviceBrick found = FindParameterDevice(subDevice);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private bool HoldsParameter(IEnumerable<IModel> models)
        {
            if (models == null)
            {
                return false;
            }
            foreach (IModel model in models)
            {
                foreach (IConfiguration configuration in model.GetRootConfigurations())
                {
                    if (HoldsParameter(configuration))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool HoldsParameter(IConfiguration configuration)
        {
            foreach (IParameter configurationParameter in configuration.GetParameters())
            {
                // Parameters are matched by instance, not by Id. A parameter with the same Id in
                // another device's manager does not select that device.
                if (ReferenceEquals(configurationParameter, parameter))
                {
                    return true;
                }
            }
            foreach (IConfiguration subConfiguration in configuration.GetSubConfigurations())
            {
                if (HoldsParameter(subConfiguration))
                {
                    return true;
                }
            }
            return false;
        }

        private void NotifyWarning(string message)
        {
            // Failures are reported as warnings only, through the kernel passed at construction.
            kernel.ServicesManager.NotifyError(ErrorLevel.Warning, message);
        }

        #endregion
    }
}
