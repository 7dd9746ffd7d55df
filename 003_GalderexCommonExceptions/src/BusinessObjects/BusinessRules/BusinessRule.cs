using System;

namespace Galderex.Common.BusinessObjects.BusinessRules
{
    /// <summary>
    /// A rule on one property of a business object, read by the property's name.
    /// </summary>
    [Serializable]
    public abstract class BusinessRule
    {
        public string PropertyName { get; private set; }
        public string ErrorMessage { get; set; }

        protected BusinessRule(string propertyName)
        {
            PropertyName = propertyName;
            // The default message. The two-argument constructor replaces it.
            ErrorMessage = propertyName + " is not valid";
        }

        protected BusinessRule(string propertyName, string errorMessage)
            : this(propertyName)
        {
            ErrorMessage = errorMessage;
        }

        protected object GetPropertyValue(BusinessObject businessObject)
        {
            // Looks the property up by name. A name with no public property makes GetProperty
            // return null, and the next call throws.
            return businessObject.GetType().GetProperty(PropertyName).GetValue(businessObject, null);
        }

        public abstract bool Validate(BusinessObject businessObject);
    }

    public enum ValidationDataType
    {
        Integer,
        Decimal
    }

    /// <summary>
    /// The value must lie from min to max inclusive; Integer values must also fit an int.
    /// </summary>
    [Serializable]
    public class ValidateRange : BusinessRule
    {
        private readonly decimal _Min;
        private readonly decimal _Max;
        private readonly ValidationDataType _DataType;

        public ValidateRange(string propertyName, decimal min, decimal max, ValidationDataType dataType)
            : base(propertyName)
        {
            _Min = min;
            _Max = max;
            _DataType = dataType;
            // For example, min 1 and max 10 give "X must be between 1 and 10".
            ErrorMessage = propertyName + " must be between " + min + " and " + max;
        }

        public ValidateRange(string propertyName, string errorMessage, decimal min, decimal max, ValidationDataType dataType)
            : this(propertyName, min, max, dataType)
        {
            ErrorMessage = errorMessage;
        }

        public override bool Validate(BusinessObject businessObject)
        {
            try
            {
                object value = GetPropertyValue(businessObject);
                // Convert.ToInt32 throws outside the int range and rounds a fractional number to
                // even, so 2.5 becomes 2. Decimal keeps the fraction.
                decimal number = _DataType == ValidationDataType.Integer ? Convert.ToInt32(value) : Convert.ToDecimal(value);
                return number >= _Min && number <= _Max;
            }
            catch
            {
                // Null converts to 0 and is checked as 0. A value that does not convert, overflows
                // or has no property fails here instead of throwing.
                return false;
            }
        }
    }

    /// <summary>
    /// The text's length must lie from min to max inclusive; null passes only when allowed.
    /// </summary>
    [Serializable]
    public class ValidateLength : BusinessRule
    {
        private readonly int _Min;
        private readonly int _Max;
        private readonly bool _NullAllowed;

        public ValidateLength(string propertyName, string errorMessage, int min, int max, bool nullAllowed)
            : base(propertyName, errorMessage)
        {
            _Min = min;
            _Max = max;
            _NullAllowed = nullAllowed;
        }

        public override bool Validate(BusinessObject businessObject)
        {
            // The as cast treats a non-string value like null. A missing property throws here,
            // since nothing catches it.
            var value = GetPropertyValue(businessObject) as string;
            if (value == null)
                return _NullAllowed;
            return value.Length >= _Min && value.Length <= _Max;
        }
    }

    /// <summary>
    /// The value must be an instance of the given type; null is not.
    /// </summary>
    [Serializable]
    public class ValidateObjectType : BusinessRule
    {
        private readonly Type _Type;

        public ValidateObjectType(string propertyName, Type type)
            : base(propertyName, propertyName + " must be of type " + type.Name)
        {
            _Type = type;
        }

        public override bool Validate(BusinessObject businessObject)
        {
            // False for null. True for subclasses and implementers of the type.
            return _Type.IsInstanceOfType(GetPropertyValue(businessObject));
        }
    }
}
