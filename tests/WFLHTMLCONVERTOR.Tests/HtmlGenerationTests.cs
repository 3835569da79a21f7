/*
 * Runs the HtmlGeneration SOAP client against the test hosts: a transferred file is then found by
 * CheckOnFileExists, which returns its full path in the site folder, while an unknown name returns
 * an empty string.
 */
using System.IO;
using WFLNotificationService.HtmlGeneration;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class HtmlGenerationTests
    {
        [Fact]
        public void Client_TransfersAFile_ThenFindsIt()
        {
            using (TestHosts oHosts = new TestHosts(""))
            {
                HtmlGenerationSoapClient oClient = new HtmlGenerationSoapClient();

                // The ampersand checks that the text survives XML escaping on the way out and
                // back.
                Assert.True(oClient.TransferHTMLFile("<p>Leave & form</p>", "Leave100.html", new object[] { "WorkflowID" }, new object[] { "100" }));
                string sPath = oClient.CheckOnFileExists("Leave100.html", true, "ltr");

                Assert.Equal(Path.Combine(oHosts.sSiteFolder, "Leave100.html"), sPath);
                Assert.Equal("<p>Leave & form</p>", File.ReadAllText(sPath));
                Assert.Equal("", oClient.CheckOnFileExists("Never.html", true, "ltr"));
                oClient.Close();
            }
        }
    }
}
