/*
 * Validates an integer property that must be either zero or pass the 30 to 250 range check done by
 * a wrapped ValidateRange, and values that do not parse as integers fail.
 */
using Galderex.Common.BusinessObjects.BusinessRules;

namespace Galderex.Devices.RSI.BusinessRules
{
    public class ValidateRSIThreshold : BusinessRule
    {
        #region Variables
        private ValidateRange _ValidateRange;
        #endregion

        #region Constructors
        public ValidateRSIThreshold(string propertyName) : base(propertyName)
        {
            _ValidateRange = new ValidateRange(propertyName, 30, 250, ValidationDataType.Integer);
            base.ErrorMessage = propertyName + " is an invalid identifier";
        }
        public ValidateRSIThreshold(string propertyName, string errorMessage) : this(propertyName)
        {
            // Runs after the chained constructor, so this message replaces the default one set
            // there.
            base.ErrorMessage = errorMessage;
        }
        #endregion

        #region Methods
        public override bool Validate(Galderex.Common.BusinessObjects.BusinessObject businessObject)
        {
            try
            {
                // A null property value or non-integer text throws here and is reported as invalid
                // by the catch.
                int value = int.Parse(GetPropertyValue(businessObject).ToString());
                // 0 is valid
                if (value == 0)
                    return true;

                return _ValidateRange.Validate(businessObject);
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
