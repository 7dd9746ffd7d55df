using Galderex.Common.BusinessObjects;
using Galderex.Common.BusinessObjects.BusinessRules;
using Galderex.Common.Extensions;
using Galderex.Devices.Protector;
using Galderex.Devices.RSI.BusinessRules;
using Galderex.Devices.Users;
using System;
using System.Collections;

namespace Galderex.Devices.RSI.Users
{
    /// <summary>
    /// Wraps a reader privilege level. The parameterless constructor starts at Unknown.
    /// </summary>
    public class RSIPrivilege : IPrivilege
    {
        public RSIPrivilege()
        {
            PrivilegeType = RSIPrivilegeTypes.Unknown;
        }

        public RSIPrivilege(RSIPrivilegeTypes privilege)
        {
            PrivilegeType = privilege;
        }

        public RSIPrivilege(int privilege)
        {
            PrivilegeType = privilege.AsEnumeratorType(RSIPrivilegeTypes.Unknown);
        }

        public RSIPrivilegeTypes PrivilegeType { get; set; }

        public int AsInt
        {
            get { return PrivilegeType.AsInt(-1); }
            set { PrivilegeType = value.AsEnumeratorType(RSIPrivilegeTypes.Unknown); }
        }

        public override string ToString()
        {
            return PrivilegeType.ToString();
        }

        /// <summary>
        /// Null gives false, but any object that is not an RSIPrivilege throws instead of returning
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {           
            if (obj == null) return false;
            if (!(obj is RSIPrivilege)) throw new Exception("obj must be RSIPrivilege type.");
            var a = obj as RSIPrivilege;
            return this.PrivilegeType == a.PrivilegeType;
        }

        public override int GetHashCode()
        {
            return this.PrivilegeType.GetHashCode();
        }
    }

    /// <summary>
    /// Holds a hand template as nine bytes, written as dash-separated decimals such as
    /// "12-0-255-3-4-5-6-7-8".
    /// </summary>
    public class RSITemplate : ITemplate
    {
        /// <summary>
        /// A null template, or one whose nine bytes are all zero, counts as having no template.
        /// </summary>
        public bool HasTemplate { get { return Template != null && ToString() != "0-0-0-0-0-0-0-0-0"; } }

        public RSITemplate(byte[] template)
        {
            // Construction fails unless MXSourceProtector.Activated is true. The same check guards
            // the string constructor and RSIUser.
            if (!MXSourceProtector.Activated) throw new Exception("Internal Error.  Unable to create object");
            Template = template;
        }

        public RSITemplate(string template)
        {
            if (!MXSourceProtector.Activated) throw new Exception("Internal Error.  Unable to create object");
            Template = ToBytes(template);
        }

        /// <summary>
        /// Null input gives a null template. Anything other than exactly nine dash-separated
        /// values, each 0 to 255, throws InvalidTemplateValueException.
        /// </summary>
        private byte[] ToBytes(string templateStr)
        {
            if (templateStr == null) return null;
            var templateStrings = templateStr.Split('-');
            var bytes = new byte[9];
            if (templateStrings.Length != 9)
                throw new Exceptions.InvalidTemplateValueException("Passed value is not a hand template.");
            for (int i = 0; i < 9; i++)
            {
                if (!byte.TryParse(templateStrings[i], out bytes[i]))
                    throw new Exceptions.InvalidTemplateValueException("Passed value is not a hand template.");
            }
            return bytes;
        }

        public byte[] Template { get; set; }

        /// <summary>
        /// Only the first nine bytes are read, so a shorter array throws and a longer one is cut
        /// off. A null template gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            if (this.Template == null) return "";
            for (int i = 0; i < 9; i++)
            { 
                result+= Template[i];                
                if (i < 8) result += "-";
            }
            return result;
        }

        /// <summary>
        /// The clone holds the same byte array, so changing bytes in place changes both objects.
        /// </summary>
        public RSITemplate Clone()
        {
            return new RSITemplate(this.Template);
        }

        /// <summary>
        /// Equality goes by the nine-byte string form. Null gives false and other types throw.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is RSITemplate)) throw new Exception("obj must be RSITemplate type.");
            var a = obj as RSITemplate;
            return this.ToString().Equals(a.ToString());
        }

        /// <summary>
        /// XOR of the nine bytes keeps equal templates hashing alike. A null Template throws here.
        /// </summary>
        public override int GetHashCode()
        {

            return Template[0].GetHashCode() ^
                Template[1].GetHashCode() ^
                Template[2].GetHashCode() ^
                Template[3].GetHashCode() ^
                Template[4].GetHashCode() ^
                Template[5].GetHashCode() ^
                Template[6].GetHashCode() ^
                Template[7].GetHashCode() ^
                Template[8].GetHashCode();
        }
    }

    

    public class RSITimeZone : BusinessObject, ITimeZone
    {
        /// <summary>
        /// Chaining to this() registers the time zone rule before the ID is set.
        /// </summary>
        public RSITimeZone(string timeZone) : this()
        {
            TimeZoneID = timeZone.AsInt(0);
        }
        public RSITimeZone(int timeZone) : this()
        {
            TimeZoneID = timeZone;
        }

        public RSITimeZone()
        {
            AddRule(new ValidateRSITimeZone("TimeZoneID"));
        }

        public int TimeZoneID { get; set; }

        public override string ToString()
        {
            return this.TimeZoneID.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is RSITimeZone)) throw new Exception("obj must be RSITimeZone type.");
            var a = obj as RSITimeZone;
            return this.TimeZoneID == a.TimeZoneID;
        }

        public override int GetHashCode()
        {
            return this.TimeZoneID.GetHashCode();
        }
    }


    /// <summary>
    /// Reader user with one time zone, one hand template and one-to-one verification.
    /// </summary>
    [Serializable]
    public class RSIUser : DeviceUserAbstract
    {
        /// <summary>
        /// Always true for this reader.
        /// </summary>
        public bool HPTemplatesRegistered { get { return true; } }
        public RSIUser(long userID, string userName, bool userNameSupported, bool userEnabled, int threshold, RSIPrivilege userPrivilege, int timeZone, RSITemplate handTemplate)
            : this()
        {
            if (!MXSourceProtector.Activated) throw new Exception("Internal Error.  Unable to create object");
            this.ID = userID;
            this.Name = userName;
            this.isUserNameSupported = userNameSupported;            
            this.Enabled = userEnabled;            
            this.Threshold = threshold;            
            this.Privilege = userPrivilege;
            // Only one time zone is kept, so TimeZones always has length one after this
            // constructor.
            this.TimeZones = new int[1];
            this.TimeZones[0] = timeZone;
            this.Template = handTemplate;
            this.TypeOfVerification = VerificationTypes.HAND;
        }

        public RSIUser()
        {
            if (!MXSourceProtector.Activated) throw new Exception("Internal Error.  Unable to create object");
            // Ten-digit IDs exceed the int range, which is why ID is checked as a decimal.
            AddRule(new ValidateRange("ID","User ID must be between 1 and 9999999999.", 1, 9999999999, ValidationDataType.Decimal));
            AddRule(new ValidateLength("Name", "Name must be null or between 0 and 16 characters long.",0,16,true));
            AddRule(new ValidateRSIThreshold("Threshold"));
            AddRule(new ValidateObjectType("Privilege", typeof(RSIPrivilege)));
            AddRule(new ValidateObjectType("Template", typeof(RSITemplate)));
        }
    

        /// <summary>
        /// Template and privilege are rebuilt as new objects. Privilege must be an RSIPrivilege,
        /// and TimeZones must hold at least one entry.
        /// </summary>
        public override IDeviceUser Clone()
        {
            RSITemplate template = this.Template == null ? null : (this.Template as RSITemplate).Clone();
            var cloneObj = new RSIUser(this.ID,this.Name,this.isUserNameSupported,this.Enabled,this.Threshold,new RSIPrivilege((this.Privilege as RSIPrivilege).PrivilegeType), this.TimeZones[0],template);
            return cloneObj;
        }
        /// <summary>
        /// Compares every field, with time zones compared by value. obj must be null or an RSIUser,
        /// because any other type throws on the field access.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;            
            var otherUser = obj as RSIUser;
            if (otherUser.ID.Equals(this.ID) &&
                string.Equals(otherUser.Name, this.Name) &&
                otherUser.isUserNameSupported.Equals(this.isUserNameSupported) &&
                otherUser.Enabled.Equals(this.Enabled) &&
                otherUser.Threshold.Equals(this.Threshold) &&
                otherUser.Privilege.Equals(this.Privilege) &&
                otherUser.TimeZones.ValuesEqual(this.TimeZones) &&
                Equals(otherUser.Template, this.Template))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode() ^
                (this.Name == null ? 0 : this.Name.GetHashCode()) ^
                this.isUserNameSupported.GetHashCode() ^
                this.Enabled.GetHashCode() ^
                this.Threshold.GetHashCode() ^
                this.Privilege.GetHashCode() ^
                StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.TimeZones) ^
                (this.Template == null ? 0 : this.Template.GetHashCode());
        }
    }
}
