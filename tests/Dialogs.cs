using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// Answers the dialogs that the code under test opens, from a timer on the UI thread. Each message
// box is answered with the next of Buttons (else its first button) and its text kept in Messages;
// any other dialog runs the next step queued for its type, if any. A failed step closes its
// dialog and is kept in Errors.
class Dialogs : IDisposable
{
    public List<string> Messages = new List<string>(), Errors = new List<string>();
    public Queue<string> Buttons = new Queue<string>();
    Dictionary<string, Queue<Action<Form>>> Steps = new Dictionary<string, Queue<Action<Form>>>();
    HashSet<Form> Seen = new HashSet<Form>();
    Timer Timer = new Timer { Interval = 50 };

    public Dialogs()
    {
        Timer.Tick += (s, e) =>
        {
            foreach (var f in Application.OpenForms.Cast<Form>().Where(x => x.Visible && Seen.Add(x)).ToList())
                if (f.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    var answer = Buttons.Count > 0 ? Buttons.Dequeue() : null;
                    f.BeginInvoke((Action)(() => f.Controls.OfType<Button>().First(b => answer == null || b.Text == answer).PerformClick()));
                }
                else if (Steps.ContainsKey(f.GetType().Name) && Steps[f.GetType().Name].Count > 0)
                {
                    var step = Steps[f.GetType().Name].Dequeue();
                    f.BeginInvoke((Action)(() => { try { step(f); } catch (Exception x) { Errors.Add(x.ToString()); f.Close(); } }));
                }
        };
        Timer.Start();
    }

    static IEnumerable<Control> All(Control c) { foreach (Control k in c.Controls) { yield return k; foreach (var g in All(k)) yield return g; } }

    public void On<T>(Action<T> step) where T : Form { On(typeof(T).Name, f => step((T)f)); }

    // Types the file name into the next file dialog and presses its button (Save or Open).
    public void File(string path, string button)
    {
        On("DialogForm", f =>
        {
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
        });
    }

    void On(string type, Action<Form> step)
    {
        if (!Steps.ContainsKey(type)) Steps[type] = new Queue<Action<Form>>();
        Steps[type].Enqueue(step);
    }

    public void Dispose() { Timer.Dispose(); }
}
