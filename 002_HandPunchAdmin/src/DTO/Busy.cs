/*
 * Holds busy-indicator state; a cancel option is offered only while CommandAction is set.
 */
using System;

namespace HandPunchAdmin.DTO
{
    public class Busy
    {
        public bool ShowBusy { get; set; }
        public string Content { get; set; }
        public bool ShowCancel { get { return CommandAction != null; } }
        public Action CommandAction { get; set; }
    }
}
