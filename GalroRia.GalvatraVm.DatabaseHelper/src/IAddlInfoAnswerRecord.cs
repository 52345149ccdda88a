/*
 * Holds one AddlInfoAnswer, which callers can both read and replace through this interface.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("52B5C8CC-E8D9-4773-A925-5EC6372A2AF7")]
    public interface IAddlInfoAnswerRecord
    {
        AddlInfoAnswer InfoAnswer{ get; set; }
    }
}
