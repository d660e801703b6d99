/*
 * Delegate signatures for typed messages, refresh callbacks and status text.
 */
using System;

namespace Data
{
    public delegate void dMessage(eMessageType messageType, string message);
    public delegate void dRefreshCallback(object sender, EventArgs e);
    public delegate void dStatus(string message);
}
