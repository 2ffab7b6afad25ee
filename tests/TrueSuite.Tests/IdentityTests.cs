/*
 * Checks that an identity property set through one TrueAPI is read back by a fresh one, and that
 * an authentication request is accepted.
 */
using TrueAPIAdapter;
using TrueSuite.Data;
using Xunit;

namespace TrueSuite.Tests
{
    public class IdentityTests : TestHome
    {
        [Fact]
        public void IdentityPropertySetIsReadBack()
        {
            TrueAPI api = new TrueAPI();
            api.SetIdentityProperty(TA_Identity_Property.TA_Identity_Prop_Name, "alice");

            Assert.Equal("alice", new TrueAPI().GetIdentityProperty(TA_Identity_Property.TA_Identity_Prop_Name));
        }

        [Fact]
        public void AuthenticationRequestIsAccepted()
        {
            // TA_Execute accepts a request only when its size is two bytes per char.
            Assert.True(new TrueAPI().GetAuthentication());
        }
    }
}
