using bsd_database_updates;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The schema updater (DbUpdates.CheckVersion) writes its DDL in the dialect of the connection's provider, whatever
    ///     Platform the caller sets (wndSelectProject.UpdateDB passes SQL Server for an Access .mdb), and gives numbers and
    ///     yes/no the defaults of Access, on which the code relies.
    /// </summary>
    public class DatabaseUpdateTests
    {
        [Fact]
        public void TheProviderChoosesTheDialectAndNumbersAndYesNoDefaultToZero()
        {
            bool access = DbUpdates.IsAccess("Microsoft.ACE.OLEDB.12.0", DbUpdates.BSD_Platform.bsdplatform_SQLServer);
            Assert.Equal("LONG DEFAULT 0", DbUpdates.SqlType("long", access));
            Assert.Equal("YESNO NOT NULL DEFAULT 0", DbUpdates.SqlType("yesno", access));

            bool sqlServer = DbUpdates.IsAccess("SQLNCLI11", DbUpdates.BSD_Platform.Access);
            Assert.Equal("FLOAT DEFAULT 0", DbUpdates.SqlType("double", sqlServer));
            Assert.Equal("BIT NOT NULL DEFAULT 0", DbUpdates.SqlType("yesno", sqlServer));
        }
    }
}
