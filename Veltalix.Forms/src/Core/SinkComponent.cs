/*
 * Declares one event, ForceCloseRaised, using the plain EventHandler delegate so subscribers
 * receive a sender and EventArgs.
 */
using System;

namespace Veltalix.Forms.Core
{
    public interface SinkComponent
    {
        event EventHandler ForceCloseRaised;
    }
}
