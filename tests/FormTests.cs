/*
 * Checks Form1 in two ways: by starting the program through its entry point and reading the opened
 * window's title and controls, and by raising the download link's click handler.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SolreTro.Tests
{
    public class FormTests
    {
        [Fact]
        public void StartOpensTheWindowWithIdBoxExportButtonAndDownloadLink()
        {
            string[] shown = null;
            using (var timer = new Timer { Interval = 50 })
            {
                // Invoke below blocks in Application.Run until the form closes, so this tick reads
                // the form and then closes it, which lets Main return.
                timer.Tick += (sender, e) =>
                {
                    var form = (Form1)Application.OpenForms[0];
                    shown = new[] { form.Text, form.Controls["tb_ID"].GetType().Name, form.Controls["btn_CA_Export"].Text, form.Controls["linkLB_Download"].Text };
                    form.Close();
                };
                timer.Start();
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            }

            Assert.Equal(new[] { "憑證匯出工具", "TextBox", "匯出憑證", "請點此下載元大安控元件" }, shown);
        }

        [Fact]
        public void DownloadLinkClickMarksTheLinkVisited()
        {
            using (var form = new Form1())
            {
                form.Show();
                var link = (LinkLabel)form.Controls["linkLB_Download"];
                // OnLinkClicked is protected, so reflection raises the click without a mouse.
                MethodInfo onLinkClicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);

                var shown = Ui.Windows(() => onLinkClicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }));

                Assert.True(link.LinkVisited);
                // Any window that the click opens must carry this text.
                Assert.All(shown, text => Assert.Equal("Unable to open link that was clicked.", text));
            }
        }
    }
}
