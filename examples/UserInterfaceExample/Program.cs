// Example: binds UserInterface's two delegate types to a real Form and calls each with false, then
// true. No message loop: the form is never shown.
using System;
using System.Linq;
using System.Windows.Forms;
using UserInterface;

static class Program
{
    static void Main()
    {
        var form = new Form { Text = "form1" };
        form.Controls.Add(new Button { Name = "button1" });
        form.Controls.Add(new TextBox { Name = "textBox1" });
        Form1ControlEnabled controlEnabled = enable => { foreach (Control control in form.Controls) control.Enabled = enable; };
        SetMainFormTopMostHandle setTopMost = topmost => form.TopMost = topmost;
        foreach (bool value in new[] { false, true })
        {
            controlEnabled(value);
            Console.WriteLine("Form1ControlEnabled(" + value + "): " + string.Join(", ", form.Controls.Cast<Control>().Select(c => c.Name + ".Enabled=" + c.Enabled)));
            setTopMost(value);
            Console.WriteLine("SetMainFormTopMostHandle(" + value + "): " + form.Text + ".TopMost=" + form.TopMost);
        }
    }
}
