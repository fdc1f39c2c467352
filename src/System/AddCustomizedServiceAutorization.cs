namespace RENLAVO.SysDev.System
{
    /// <summary>
    /// Methode signature to control the authorization of the execution of a service by the device communication manager.
    /// </summary>
    /// <param name="serviceId">The id of the customized service that will = supposed to be executed by the device communication manager.
    /// If the DeviceCommunication layer (DDHMI_SYSDEV_LYR) is not loaded on the kernel, this argument has no meaning</param>
    /// <param name="serviceArgs">the arguments that will be send to the service of the 
    /// DeviceCommunication layer (DDHMI_SYSDEV_LYR) so that a paticular service is run by an read/write operation
    /// on the device.
    /// If the DeviceCommunication (DDHMI_SYSDEV_LYR) layer is not loaded on the kernel, this argument has no meaning</param>
    /// <returns>ServiceResult.ServiceAccepted in case of the service required was approved. Otherwise ServiceResult.ServiceRejected or ServiceResult.ServiceCancelled</returns>
    public delegate ServiceResult AddCustomizedServiceAutorization(string serviceId, object[] serviceArgs);
}
