using RecogSys.RdrAccess;
using Galderex.Devices.RSI.Extensions;
using Galderex.Devices.RSI.Logs;
using Galderex.Devices.Logs;
using Galderex.Devices.RSI.Users;
using Galderex.Devices.Protector;
using Galderex.Devices.Users;
using Galderex.Devices.Exceptions;
using Galderex.Devices.Connections;
using Galderex.Devices.RSI.BusinessRules;
using Galderex.Devices.Extensions;


namespace Galderex.Devices.RSI.Devices
{
    public class CalibrationData
    {
        public int Exposure { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public bool ExposureValueFailed { get; set; }
        public override string ToString()
        {
            string calibrationDataStr = "Row = " + Row.ToString() +
                ", Column = " + Column.ToString();
            if (!ExposureValueFailed)
                calibrationDataStr += ", Exposure = " + Exposure.ToString();
            else
                calibrationDataStr += ". Unable to get Exposure value.  Your HandPunch might have old version of EPROM.";
            return calibrationDataStr;
        }
        /// <summary>
        /// Acceptable when row and column each lie from -2 to 2 and exposure from 90 to 130
        /// inclusive. A failed exposure read skips the exposure check. Row 1 with Column -3 fails.
        /// </summary>
        public bool isAcceptable()
        {
            bool colIsGood = ((Column >= -2) && (Column <= 2));
            bool rowIsGood = ((Row >= -2) && (Row <= 2));
            bool exposureIsGood = true;
            if (!ExposureValueFailed)
                exposureIsGood = ((Exposure >= 90) && (Exposure <= 130));
            
            return (colIsGood && rowIsGood && exposureIsGood);
            
        }   
    }
}
