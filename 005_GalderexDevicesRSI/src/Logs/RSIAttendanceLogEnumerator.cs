using System;
using RecogSys.RdrAccess;
using Galderex.Devices.Users;
using Galderex.Devices.Extensions;
using Galderex.Devices.RSI.Extensions;

namespace Galderex.Devices.RSI.Logs
{
    /// <summary>
    /// Walks the reader's data logs. Status is read on construction and read again after each
    /// record to decide whether more remain.
    /// </summary>
    public class RSIAttendanceLogEnumerator
    {
        const int TRUE = 1;
        const int FALSE = 0;
        private CRsiHandReader _Device;
        private int rtn = TRUE;
        private bool hasLog = false;
        RSI_STATUS status = new RSI_STATUS();
        private RSI_DATALOG dataLog = new RSI_DATALOG();
        
        public RSIAttendanceLogEnumerator(CRsiHandReader device)
        {
            _Device = device;
            rtn = _Device.CmdGetStatus(status);
            if (rtn == FALSE) throw new Exceptions.DeviceConnectionException(10101,"Unable to connect to device");
            hasLog = (0 < status.dlog_rdy);
        }

        public bool isLogExist()
        {
            return hasLog;
        }        
        public Galderex.Devices.Logs.IAttendanceLog getNextLog()
        {
            Galderex.Devices.Logs.IAttendanceLog log = null;
            // Calling when no log remains, or after a failed reader call, throws.
            if (hasLog && TRUE == rtn)
            {
                rtn = _Device.CmdGetDatalog(dataLog);
                if (rtn == FALSE)
                {
                    // On failure, CmdGetPreviousDatalog is tried up to three times.
                    int cnt = 0;
                    while ((cnt < 3) && (rtn == FALSE))
                    {
                        rtn = _Device.CmdGetPreviousDatalog(dataLog);
                        cnt++;
                    }
                }
                if (rtn == FALSE)
                    throw new Exceptions.DeviceConnectionException(10132, "Error retrieving logs from the reader");
                // Only compressed-template records become logs. Other formats return null but
                // still advance.
                if( dataLog.format == RSI_DATALOG_FORMAT.RSI_DATALOG_TEMPLATE_COMPRESSED ) {
                    int year = dataLog.pTimestamp.year;
                    // Two-digit years take the current century, except 99, which takes the
                    // previous one. In 2024, 5 becomes 2005 and 99 becomes 1999.
                    if( year < 100 ) {
                        int century = DateTime.Now.Year / 100;
                        if ( year == 99 ) century--;
                        year = century * 100 + year; 
                    }
                    log = new Galderex.Devices.Logs.AttendanceLog( 
                        long.Parse( dataLog.pOperand.GetID() ) , 
						VerificationTypes.HAND,
                        dataLog.taCode.AsRegistrationType(),  // Time Attendance
                        new DateTime( year, dataLog.pTimestamp.month , dataLog.pTimestamp.day,
                            dataLog.pTimestamp.hour , dataLog.pTimestamp.minute, dataLog.pTimestamp.second ));
                }
                rtn = _Device.CmdGetStatus(status);
                hasLog = (0 < status.dlog_rdy);
            }
            else
            {
                throw new Exception("Logs do not exist");
            }
            return log;
        }
    }
}
