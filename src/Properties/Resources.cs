namespace RENLAVO.SysDev.Properties
{
    /// <summary>
    /// Texts of the messages shown to the user by the system device (English).
    /// </summary>
    public static class Resources
    {
        #region Connection

        /// <summary>
        /// Warning sent when the communication with the device is lost while connected.
        /// </summary>
        public static string CONNECTION_LOST
        {
            get { return "The connection with the device has been lost. The device is now disconnected."; }
        }

        /// <summary>
        /// Warning sent when no communication protocol is active.
        /// </summary>
        public static string DTM_IS_OFFLINE
        {
            get { return "No communication protocol is active: the device is offline. Set a communication protocol and try again."; }
        }

        /// <summary>
        /// Warning sent when another DTM is already connected in synchronized mode.
        /// </summary>
        public static string MESSAGE_ANOTHER_DTM_IN_SYNC_MODE
        {
            get { return "Another DTM is already connected in synchronized mode. Disconnect it before connecting this one."; }
        }

        /// <summary>
        /// Message sent when an action is refused because the device is connected.
        /// </summary>
        public static string NOT_SUPPORTED_IN_SYNCHRONIZED
        {
            get { return "This action is not available while the device is connected. Disconnect the device and try again."; }
        }

        /// <summary>
        /// Message sent when an action needs the device to be connected.
        /// </summary>
        public static string SUPPORTED_ONLY_IN_SYNCHRONIZED
        {
            get { return "This action is only available while the device is connected. Connect the device and try again."; }
        }

        /// <summary>
        /// Title of the box shown when a disconnection is refused during a scope acquisition.
        /// </summary>
        public static string DISCONNECT_REFUSED_DURING_SCOPE_ACQUISITION_TITLE
        {
            get { return "Disconnection refused"; }
        }

        /// <summary>
        /// Text of the box shown when a disconnection is refused during a scope acquisition.
        /// </summary>
        public static string DISCONNECT_REFUSED_DURING_SCOPE_ACQUISITION_MESSAGE
        {
            get { return "An oscilloscope acquisition is in progress. Stop the acquisition before disconnecting."; }
        }

        #endregion

        #region Import

        /// <summary>
        /// Title of the box shown when a file cannot be imported.
        /// </summary>
        public static string MESSAGE_IMPORT_ERROR_TITLE
        {
            get { return "Import error"; }
        }

        /// <summary>
        /// Text of the box shown when a file cannot be imported.
        /// </summary>
        public static string MESSAGE_IMPORT_ERROR
        {
            get { return "The file cannot be imported: its format is not recognized or its content is not valid."; }
        }

        #endregion

        #region Topology

        /// <summary>
        /// Link to the page where the latest device descriptions can be downloaded (shown when a device is not supported).
        /// </summary>
        public static string ZALLANEXWEBSITEDOWNLOADLINK
        {
            get { return "https://www.zallanex-electric.example/downloads"; }
        }

        #endregion

        #region Closing the window

        /// <summary>
        /// Title of the box shown when the window cannot be closed.
        /// </summary>
        public static string Close_Window_Title
        {
            get { return "Close window"; }
        }

        /// <summary>
        /// Text shown when the window cannot be closed because the motor is running.
        /// </summary>
        public static string Message_MotorRunning
        {
            get { return "The motor is running. Stop the motor before closing the window."; }
        }

        /// <summary>
        /// Text shown when the window cannot be closed because the command is active.
        /// </summary>
        public static string Message_CommandActive
        {
            get { return "The command of the device is active. Release the command before closing the window."; }
        }

        #endregion
    }
}
