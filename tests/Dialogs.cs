using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

// Answers the modal dialogs that the code under test opens, from a timer on the UI thread.
static class Dialogs
{
    public static IEnumerable<Control> All(Control c) { foreach (Control k in c.Controls) { yield return k; foreach (var g in All(k)) yield return g; } }

    public static Action<Form> Press(string text) { return f => All(f).OfType<Button>().First(b => b.Text == text).PerformClick(); }

    // Types the file name into the open file dialog and presses its button (Save or Open).
    public static Action<Form> File(string path, string button)
    {
        return f => { All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path; Press(button)(f); };
    }

    // One step for each dialog as it opens; later ones are accepted with OK, else cancelled.
    public static Timer Answer(params Action<Form>[] steps)
    {
        var queue = new Queue<Action<Form>>(steps);
        Form last = null;
        var timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (form == null || form == last) return;
            last = form;
            if (queue.Count > 0) queue.Dequeue()(form);
            else (All(form).OfType<Button>().Any(b => b.Text == "OK") ? Press("OK") : Press("Cancel"))(form);
        };
        timer.Start();
        return timer;
    }
}
