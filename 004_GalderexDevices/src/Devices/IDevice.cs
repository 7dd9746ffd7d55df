/*
 * Declares the contract for a device: connecting through an IConnection, reading and writing its
 * clock, date format and daylight-saving dates, managing stored users, reading network and serial
 * settings and hardware details, adjusting the match threshold, and fetching or clearing
 * attendance logs. The enums after the interface name device kinds, authentication methods and
 * configurable options. Users and log entries are passed as the IDeviceUser and IAttendanceLog
 * interfaces, not as concrete types.
 */
using Galderex.Devices.Common.Devices;
using Galderex.Devices.Connections;
using Galderex.Devices.Logs;
using Galderex.Devices.Users;

using System;
using System.Collections.Generic;

namespace Galderex.Devices.Devices
{
    public interface IDevice
    {
        //General
        IConnection DeviceConnection { get; set; }
        ConnectionType TypeOfConnection { get; }

        bool Connected { get; }
        bool IsRebootRequired { get; }

        void Connect(IConnection connection);
        void Connect();
        void Reconnect();
        void Disconnect();

        void Enable();
        void Disable();

        //Time
        DateTime GetDateTime();
        void SetDateTime(DateTime dt);

        IDateFormat GetDateFormat();
        void SetDateFormat(IDateFormat dateFormat);

        bool Get24HourFormat();
        void Set24HourFormat(bool value);

        AuthenticationType AuthenticationTypes { get; set; }

        void SetDaylightSaving(DateTimePair dates);
        DateTimePair GetDaylightSaving();

        //Users
        int GetUserCount();
        int GetMaxUserAllowed();
        int GetAdminCount();

        List<IDeviceUser> GetAllUsers();

        void AddUser(IDeviceUser user);
        void UpdateUser(IDeviceUser user);
        /// <summary>
        /// Users can be deleted by object or by bare ID; the long ID matches IDeviceUser.ID.
        /// </summary>
        void DeleteUser(IDeviceUser user);
        void DeleteUser(long userID);

        int GetMaxUserIdLength();
        /// <summary>
        /// The argument is a count of digits, not a numeric upper bound on IDs.
        /// </summary>
        void SetMaxUserIdLength(int digits);

        //Networking
        string GetIPAddress();
        string GetNetMask();
        string GetGateway();
        string GetMACAddress();

        //RS232 & RS485 connection
        BaudRates GetBaudRate();
        void SetBaudRate(BaudRates rate);

        NetSpeed GetNetSpeed();
        void SetNetSpeed(NetSpeed speed);

        RSConnectionType GetRSConnectionType();
        void SetRSConnectionType(RSConnectionType connType);

        //Information Retrieval
        string GetReaderModel();
        string GetMemorySize();
        string GetSerialNumber();
        string GetFirmwareVersion();

        /// <summary>
        /// The firmware comes as a file path rather than as bytes.
        /// </summary>
        void UpdateFirmware(string filePath);

        string GetCommunicationAdaptorType();

        //Features
        int GetMatchThreshold();
        void SetMatchThreshold(int thresh);

        //Attendance Logs
        int GetAttLogCount();
        int GetMaxAttLogAllowed();

        /// <summary>
        /// Reading and clearing logs are separate calls, so entries are kept only if
        /// GetAllAttendanceLogs runs before DeleteAllAttendanceLogs.
        /// </summary>
        List<IAttendanceLog> GetAllAttendanceLogs();
        void DeleteAllAttendanceLogs();
    }



    /// <summary>
    /// Values start at 1, so default(DeviceType), which is 0, matches no named member; Virtual
    /// stands apart at 99.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Hand Punch device
        /// </summary>
        HandPunch = 0x01,

        /// <summary>
        /// Fingerprint device
        /// </summary>
        Fingerprint = 0x02,

        /// <summary>
        /// Proximity Card device
        /// </summary>
        ProximityCard = 0x03,

        /// <summary>
        /// Fingerprint and Proximity Card device
        /// </summary>
        FingerprintAndProximityCard = 0x04,

        /// <summary>
        /// Face Recognition device
        /// </summary>
        FaceRecognition = 0x05,

        /// <summary>
        /// Face Recognition and Proximity Card device
        /// </summary>
        FaceRecognitionAndProximityCard = 0x06,

        /// <summary>
        /// Face Recognition, Fingerprint and Proximity Card device
        /// </summary>
        FaceRecognitionAndFingerprintAndProximityCard = 0x07,

        /// <summary>
        /// Virtual device
        /// </summary>
        Virtual = 99
    }

    /// <summary>
    /// Password, Fingerprint, Card and Face each take a distinct bit, so they can be combined with
    /// bitwise OR and tested one by one.
    /// </summary>
    public enum AuthenticationType
    {
        Hand = 0x00,

        Password = 0x01,

        Fingerprint = 0x02,

        Card = 0x04,

        Face = 0x08
    }

    /// <summary>
    /// With no explicit values, members are numbered 0 to 9 in declaration order, so reordering
    /// them changes their numbers.
    /// </summary>
    public enum DeviceOption
    {
        DateFormat,
        VoiceActive,
        ButtonBeep,
        DeviceVolume,
        IDMustInput,
        ShowScore,
        Threshold,
        BoudRate,
        NetSpeed,
        RSConnectionType
    }
}
