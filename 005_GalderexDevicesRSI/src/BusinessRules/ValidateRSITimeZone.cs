/*
 * Validates an integer property as a time zone value, accepting only 0 through 60 inclusive and
 * rejecting anything that fails to parse.
 */
namespace Galderex.Devices.RSI.BusinessRules
{
    using Galderex.Common.BusinessObjects.BusinessRules;

    public class ValidateRSITimeZone : ValidateRange
    {
        public ValidateRSITimeZone(string propertyName)
            : base(propertyName, 0, 100, ValidationDataType.Integer)
        {
            base.ErrorMessage = propertyName + " is an invalid identifier";
        }

        public ValidateRSITimeZone(string propertyName, string errorMessage)
            : this(propertyName)
        {
            base.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// This override does its own bounds check instead of calling the base range check, so 75
        /// is rejected.
        /// </summary>
        public override bool Validate(Galderex.Common.BusinessObjects.BusinessObject businessObject)
        {
            try
            {
                // Null or non-numeric values throw and end in the catch.
                int value = int.Parse(GetPropertyValue(businessObject).ToString());
                if (value < 0)
                    return false;
                else if (value > 60)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
