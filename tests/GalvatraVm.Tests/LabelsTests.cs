using System;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class LabelsTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly Labels labels = new Labels();

        public LabelsTests()
        {
            labels.DbProperties = db.Properties;
        }

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void ParseVisitorNameSplitsBothOrders()
        {
            VisitorName name = labels.ParseVisitorName("Dr. John Quincy Adams Jr");
            Assert.Equal(new[] { "Dr.", "John", "Quincy", "Adams", "Jr" }, new[] { name.Prefix, name.FirstName, name.MiddleName, name.LastName, name.Suffix });
            name = labels.ParseVisitorName("Van Buren, Martin");
            Assert.Equal(new[] { "", "Martin", "", "Van Buren", "" }, new[] { name.Prefix, name.FirstName, name.MiddleName, name.LastName, name.Suffix });
        }

        [Fact]
        public void CheckInMethodStringIsTheMethodName()
        {
            Assert.Equal("RFCardID", labels.GetCheckInMethodString(LabelData.CheckInMethod.RFCardID));
        }
    }
}
