using MyApp.Models;

namespace MyApp.Services
{
    /// <summary>
    /// Interface for device communication and data reading operations.
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Reads product information table from the connected device.
        /// </summary>
        byte[] ReadProductTable(ConnectedDevice connectedDevice);
        
        /// <summary>
        /// Reads real-time data table from the connected device.
        /// </summary>
        byte[] ReadRealTimeTable(ConnectedDevice connectedDevice);
        
        /// <summary>
        /// Reads setup data table from the connected device.
        /// </summary>
        byte[] ReadSetupDataTable(ConnectedDevice connectedDevice);
        
        /// <summary>
        /// Reads limit settings table from the connected device.
        /// </summary>
        byte[] ReadLimitTable(ConnectedDevice connectedDevice);
        
        /// <summary>
        /// Writes command data to the device via serial communication.
        /// </summary>
        byte[] WriteToSerial(byte[] cmdData, ConnectedDevice connectedDevice, int timeout);
    }
    
    /// <summary>
    /// Interface for local file operations and storage.
    /// </summary>
    public interface ILocalFileProvider
    {
        /// <summary>
        /// Saves text content to a local file.
        /// </summary>
        bool SaveTextFile(string contents, string filename);
    }
    
    /// <summary>
    /// Interface for portal communication.
    /// </summary>
    public interface IPortalService
    {
        /// <summary>
        /// Gets device details from portal using serial number.
        /// </summary>
        PortalDevice GetPortalDetails(string serialNo, int hardwareTypeID);
        
        /// <summary>
        /// Classifies a device through the portal.
        /// </summary>
        IntResponse ClassifyDevice(int deviceID, string useDeviceSerialNumber);
    }
}
