/*
 * Tests the connection string parser and the dialog that edits connection strings. The parser
 * tests feed strings in directly. The dialog tests build a real dialog on a separate STA thread
 * through OnDialog, then set and read its ConnectionString property and look up its controls by
 * name. They also fire its private click handlers by reflection and read back the text of any
 * message box a handler shows.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelsaRex;
using Xunit;

namespace BackEnd.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void ParsesEachProvidersKeysAndQuotedValues()
        {
            // A semicolon inside quotes stays part of the value, and a doubled quote reads back as
            // one quote, so 'it''s' gives it's.
            var Disk = ConnectionStringParser.Parse("Provider='Disk';Container='C:\\data;old';Account='it''s';");
            Assert.Equal("Disk", Disk["Provider"]);
            Assert.Equal("C:\\data;old", Disk["Container"]);
            Assert.Equal("it's", Disk["Account"]);
            var S3 = ConnectionStringParser.Parse("Provider='AmazonS3';Region='eu-west-1';AccessKey='A';SecretKey='S';Container='b/f';");
            // The keys come back in the order they were written, not sorted.
            Assert.Equal(new[] { "Provider", "Region", "AccessKey", "SecretKey", "Container" }, S3.Keys.ToArray());
            var Azure = ConnectionStringParser.Parse("Provider='Azure';UseDevelopmentStorage='true';Container='c';");
            Assert.Equal("true", Azure["UseDevelopmentStorage"]);
        }

        /// <summary>
        /// Each input is expected to fail: an empty string, a pair without its closing semicolon, a
        /// key given twice, and a pair that starts with '='.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("Provider='Disk'")]
        [InlineData("Provider='Disk';Provider='Azure';")]
        [InlineData("=='x';")]
        public void RefusesBrokenInput(string Input)
        {
            // ThrowsAny passes on any exception type, so the test fixes only that parsing fails,
            // not how.
            Assert.ThrowsAny<Exception>(() => ConnectionStringParser.Parse(Input));
        }

        /// <summary>
        /// Runs the dialog's own handlers on an STA thread; message boxes it shows are closed by a
        /// timer and their captions collected.
        /// </summary>
        static void OnDialog(Action<ConnectionStringDialog, Func<string, string>> Steps)
        {
            // Assertions in Steps run on the other thread. Their exception is kept here and thrown
            // again on the test thread after Join, with the original as the inner exception.
            Exception Failure = null;
            var Thread = new Thread(() =>
            {
                try
                {
                    using (var Dialog = new ConnectionStringDialog())
                    {
                        Dialog.Show();
                        // The second argument given to Steps takes the name of a handler, runs it,
                        // and returns the text of the last other form it closed, or null if none
                        // opened.
                        Steps(Dialog, Handler =>
                        {
                            string Shown = null;
                            // A Windows Forms timer ticks through the thread's message loop, which
                            // a modal message box keeps pumping. So the tick can close the box
                            // while the handler call below is still blocked inside it.
                            var Closer = new System.Windows.Forms.Timer { Interval = 200 };
                            Closer.Tick += (Sender, Args) =>
                            {
                                // The open forms are copied to a list first, because closing a
                                // form changes Application.OpenForms while it is being walked.
                                foreach (Form Open in Application.OpenForms.Cast<Form>().ToList())
                                    if (Open != Dialog) { Shown = MessageText(Open); Open.Close(); }
                            };
                            Closer.Start();
                            // The handler must be a non-public instance method taking a sender and
                            // EventArgs. For any other name GetMethod returns null and the call
                            // fails.
                            typeof(ConnectionStringDialog).GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dialog, new object[] { Dialog, EventArgs.Empty });
                            Closer.Stop();
                            return Shown;
                        });
                    }
                }
                catch (Exception Ex) { Failure = Ex; }
            });
            // Windows Forms controls need a single-threaded apartment, so the thread is set to STA
            // before it starts.
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            Thread.Join();
            if (Failure != null) throw new Exception("dialog", Failure);
        }

        static string MessageText(Form Box)
        {
            // Takes the first non-public string field whose name contains "text" as the message,
            // and falls back to the form's caption when the form type has no such field.
            var Field = Box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(F => F.FieldType == typeof(string) && F.Name.Contains("text"));
            return Field == null ? Box.Text : (string)Field.GetValue(Box);
        }

        static T Control<T>(Form Dialog, string Name) where T : Control
        {
            // Nested controls are searched too, and Single fails the test if the name matches no
            // control or more than one.
            return (T)Dialog.Controls.Find(Name, true).Single();
        }

        [Fact]
        public void DialogReadsAndWritesConnectionStrings()
        {
            OnDialog((Dialog, Click) =>
            {
                // The S3 string carries a Timeout, and reading the property back must give the
                // same string with its keys in the same order.
                Dialog.ConnectionString = "Provider='AmazonS3';Timeout='5000';Region='eu-west-1';AccessKey='A';SecretKey='S';Container='bucket';";
                Assert.Equal("Secret Key", Control<Label>(Dialog, "LabelPassword").Text);
                Assert.True(Control<ComboBox>(Dialog, "RegionComboBox").Items.Count > 10);
                Assert.Equal("eu-west-1", ((dynamic)Control<ComboBox>(Dialog, "RegionComboBox").SelectedItem).SystemName);
                Assert.Equal("Provider='AmazonS3';Timeout='5000';Region='eu-west-1';AccessKey='A';SecretKey='S';Container='bucket';", Dialog.ConnectionString);
                // The value 'TRUE' is expected to come back as 'true'.
                Dialog.ConnectionString = "Provider='Azure';Timeout='10000';UseDevelopmentStorage='TRUE';Container='c';";
                Assert.Equal("Provider='Azure';Timeout='10000';UseDevelopmentStorage='true';Container='c';", Dialog.ConnectionString);
                Dialog.ConnectionString = "Provider='Disk';Timeout='10000';Container='/tmp';Account='me';Password='pw';";
                Assert.Equal("Parent Path", Control<Label>(Dialog, "LabelContainer").Text);
                Assert.Equal("Provider='Disk';Timeout='10000';Container='/tmp';Account='me';Password='pw';", Dialog.ConnectionString);
                // Assert.Throws needs the exact type Exception here, not a subclass, and the
                // message is compared word for word.
                var Error = Assert.Throws<Exception>(() => Dialog.ConnectionString = "Provider='Disk';");
                Assert.Equal("Invalid connection string passed!", Error.Message);
                Dialog.EncryptResponse = true;
                Assert.True(Control<TextBox>(Dialog, "encryptionPassphrase").Enabled);
            });
        }

        [Fact]
        public void DialogTestsTheConnection()
        {
            string Folder = TestHost.TempFolder();
            OnDialog((Dialog, Click) =>
            {
                // TestHost.TempFolder creates the folder, so with the must-exist box checked the
                // test button reports Success. A subfolder that was never made yields an error
                // message instead.
                Dialog.ConnectionString = "Provider='Disk';Timeout='10000';Container='" + Folder + "';";
                Control<CheckBox>(Dialog, "ContainerMustExistCheckBox").Checked = true;
                Assert.Equal("Success", Click("TestButton_Click"));
                Dialog.ConnectionString = "Provider='Disk';Timeout='10000';Container='" + Folder + "/missing';";
                Assert.StartsWith("Error opening connection - ", Click("TestButton_Click"));
            });
        }
    }
}
