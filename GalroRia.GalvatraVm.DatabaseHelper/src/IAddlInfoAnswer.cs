/*
 * Exposes one answer's text as read-only; callers cannot set it through this interface.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("7C227AA7-A900-44B5-B1EA-3686A2A21A15")]
    public interface IAddlInfoAnswer
    {
        string AnswerText { get; }
    }
}
