/*
 * Pairs a COM FORMATETC with a callback that returns a pointer and an int when data in that format
 * is requested.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    //-------------------------------------------------------------------------------- 
    // Internal classes 
    //-------------------------------------------------------------------------------- 
    internal class DataObjectDrop
    {
        public FORMATETC FORMATETC { get; set; }
        public Func<Tuple<IntPtr, int>> GetData { get; set; }
    }
}
