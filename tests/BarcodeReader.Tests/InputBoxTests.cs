/*
 * Drives FormInputBox through its BarcodeNumber property and checks the OK button, the error label
 * and the window position that carries over to the next instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Belveza.Imaging.Barcode;
using Xunit;

namespace BarcodeSplitterTests
{
    public class InputBoxTests
    {
        [Fact]
        public void AcceptsOnlyANumberStartingWithADateOfThisYear()
        {
            using (FormInputBox dlg = new FormInputBox())
            {
                dlg.Show();
                Control ok = dlg.Controls["cmdOK"];
                Control error = dlg.Controls.Find("lblErrorDisplay", true)[0];
                // The entry must start with today's month and day, so every input is built from
                // the current date.
                string today = DateTime.Now.ToString("MMdd");

                // Seven characters keep OK off without showing an error, because the entry is not
                // yet complete.
                dlg.BarcodeNumber = today + "123";
                Assert.False(ok.Enabled);
                Assert.False(error.Visible);

                // An eight-character entry ending in "123X" is accepted.
                dlg.BarcodeNumber = today + "123X";
                Assert.True(ok.Enabled);

                dlg.BarcodeNumber = today + "12X4";
                Assert.False(ok.Enabled);
                Assert.True(error.Visible);
                Assert.Equal("Keine gültige Eingabe (Nummernprüfung)", error.Text);

                // Month 13 is refused with the date message.
                dlg.BarcodeNumber = "13321234";
                Assert.False(ok.Enabled);
                Assert.Equal("Keine gültige Eingabe (Datum)", error.Text);
                dlg.Close();
            }
        }

        [Fact]
        public void ReopensWhereItWasClosed()
        {
            using (FormInputBox dlg = new FormInputBox())
            {
                dlg.Show();
                dlg.Location = new Point(123, 145);
                dlg.Close();
            }
            // A fresh instance opens at the point the first one was moved to before Close, so the
            // position outlives the form.
            using (FormInputBox dlg = new FormInputBox())
            {
                dlg.Show();
                Assert.Equal(new Point(123, 145), dlg.Location);
                dlg.Close();
            }
        }
    }
}
