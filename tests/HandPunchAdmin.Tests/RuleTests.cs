using Galderex.Devices.Exceptions;
using Galderex.Devices.RSI.Extensions;
using Galderex.Devices.RSI.Users;
using Galderex.Devices.Users;
using RecogSys.RdrAccess;
using System;
using Xunit;

namespace HandPunchAdmin.Tests
{
    /// <summary>
    /// The rules and conversions that the driver's jobs rest on.
    /// </summary>
    public class RuleTests
    {
        public RuleTests()
        {
            TestReader.PassProtector();
        }

        private static RSIUser ValidUser()
        {
            // The ID and the 16-character name are at their highest allowed values. A threshold of
            // 0 also passes.
            return new RSIUser(9999999999, "Sixteen chars ok", true, true, 0, new RSIPrivilege(5), 60, new RSITemplate("1-2-3-4-5-6-7-8-9"));
        }

        [Fact]
        public void RSIUserValidatesIdNameThresholdPrivilegeAndTemplate()
        {
            Assert.True(ValidUser().Validate());

            var user = ValidUser();
            user.ID = 10000000000;
            Assert.False(user.Validate());
            // IDs run from 1 to 9999999999.
            Assert.Equal("User ID must be between 1 and 9999999999.", user.ErrorMessage);

            user = ValidUser();
            user.Name = "Seventeen chars!!";
            Assert.False(user.Validate());
            // A null name is allowed, but a null template or privilege is not.
            user.Name = null;
            Assert.True(user.Validate());

            // Both ends of 30 to 250 are accepted.
            foreach (var threshold in new[] { 30, 250 })
            {
                user.Threshold = threshold;
                Assert.True(user.Validate());
            }
            foreach (var threshold in new[] { 29, 251, -1 })
            {
                user.Threshold = threshold;
                Assert.False(user.Validate());
            }

            user = ValidUser();
            user.Template = null;
            Assert.False(user.Validate());
            user = ValidUser();
            user.Privilege = null;
            Assert.False(user.Validate());
        }

        [Fact]
        public void RSIUserEqualsAndHashesLikeItsCloneWithOrWithoutNameAndTemplate()
        {
            var user = ValidUser();
            Assert.Equal(user.GetHashCode(), user.Clone().GetHashCode());
            user.Template = null;
            // The template takes part in equality.
            Assert.NotEqual(ValidUser(), user);
            user.Name = null;
            Assert.Equal(user, user.Clone());
            Assert.Equal(user.GetHashCode(), user.Clone().GetHashCode());
        }

        [Fact]
        public void RSITimeZoneAcceptsZeroToSixty()
        {
            // The time zone is 0 to 60 and can be given as text; text that is not a number gives
            // 0.
            Assert.True(new RSITimeZone("60").Validate());
            Assert.False(new RSITimeZone(61).Validate());
            Assert.False(new RSITimeZone(-1).Validate());
            Assert.Equal(0, new RSITimeZone("x").TimeZoneID);
        }

        [Fact]
        public void RSITemplateReadsAndWritesItsTextForm()
        {
            var template = new RSITemplate("12-0-255-3-4-5-6-7-8");
            Assert.Equal("12-0-255-3-4-5-6-7-8", template.ToString());
            Assert.True(template.HasTemplate);
            // A template of all zeros counts as having no template.
            Assert.False(new RSITemplate("0-0-0-0-0-0-0-0-0").HasTemplate);
            Assert.Equal(template, new RSITemplate(template.Template));

            // A template needs nine parts, each from 0 to 255.
            Assert.Throws<InvalidTemplateValueException>(() => new RSITemplate("1-2-3"));
            Assert.Throws<InvalidTemplateValueException>(() => new RSITemplate("1-2-3-4-5-6-7-8-256"));
        }

        [Fact]
        public void PrivilegesMapToReaderLevelsAndUnknownOnesAreRefused()
        {
            Assert.Equal(RSIPrivilegeTypes.Security, 5.AsRSIPrevilegeType());
            // Privilege numbers above 5 map to Unknown, and Unknown cannot be turned into a reader
            // level.
            Assert.Equal(RSIPrivilegeTypes.Unknown, 6.AsRSIPrevilegeType());
            Assert.Equal(RSIPrivilegeTypes.Unknown, new RSIPrivilege(6).PrivilegeType);
            Assert.Equal(RSIPrivilegeTypes.Unknown, new RSIPrivilege { AsInt = 6 }.PrivilegeType);
            Assert.Equal(3, (int)RSIPrivilegeTypes.Management.AsRSI_AUTHORITY_LEVEL());
            Assert.Throws<Exception>(() => RSIPrivilegeTypes.Unknown.AsRSI_AUTHORITY_LEVEL());
        }

        [Fact]
        public void ReaderValuesConvertAndWrongOnesThrow()
        {
            Assert.Equal(RSI_DATE_FORMAT.RSI_DD_MMM_YYYY, "ddMMMyyyy".AsRSIDate());
            Assert.Throws<Exception>(() => "YY/MM/DD".AsRSIDate());
            // Dates before 2000 cannot be sent to the reader.
            Assert.Throws<Exception>(() => new DateTime(1999, 12, 31).AsRSIDateTime());
            Assert.Throws<Exception>(() => ((RSI_BAUD)99).AsBaudRate());
            Assert.Throws<Exception>(() => ((RSI_DATE_FORMAT)99).AsString());
            // An unknown model gives text rather than throwing, unlike the other conversions.
            Assert.Equal("Unknown Model - 99", ((RSI_MODEL)99).AsString());

            var date = new RSI_TIME_DATE { year = 5, month = 2, day = 3, hour = 4, minute = 5, second = 6 };
            // The reader's year counts from 2000, so 5 gives 2005.
            Assert.Equal(new DateTime(2005, 2, 3, 4, 5, 6), date.AsDateTime());
            date.year = 0;
            Assert.True(date.AsDateTime() > DateTime.Now);
        }
    }
}
