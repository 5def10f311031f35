/*
 * Checks that lambdas bound to the Form1ControlEnabled and SetMainFormTopMostHandle delegate types
 * can disable every control on a form and make the form topmost.
 */
using System.Linq;
using System.Windows.Forms;
using UserInterface;
using Xunit;

public class UserInterfaceTests
{
    [Fact]
    public void DelegatesSetControlsEnabledAndFormTopMost()
    {
        using (var form = new Form())
        {
            form.Controls.Add(new Button());
            form.Controls.Add(new TextBox());
            // Reads form.Controls only when invoked, so both controls added above are disabled.
            Form1ControlEnabled controlEnabled = enable => { foreach (Control control in form.Controls) control.Enabled = enable; };
            SetMainFormTopMostHandle setTopMost = topmost => form.TopMost = topmost;
            controlEnabled(false);
            setTopMost(true);
            // Cast turns the non-generic ControlCollection into a typed sequence that Assert.All
            // can check.
            Assert.All(form.Controls.Cast<Control>(), control => Assert.False(control.Enabled));
            Assert.True(form.TopMost);
        }
    }
}
