using System;
using System.Runtime.InteropServices;

namespace PellaRa.BridaRa.Services
{
    public static class ExcelExceptionHelper
    {
        /// <summary>A COM failure of the Excel export as an exception whose message says what went wrong; the COM exception is kept inside.</summary>
        public static Exception Wrap(COMException ex)
        {
            string message;
            switch ((uint)ex.ErrorCode)
            {
                case 0x80040154:
                    message = "Microsoft Excel is not installed or not registered.";
                    break;
                case 0x80010001:
                case 0x8001010A:
                    message = "Microsoft Excel is busy. Close its open dialogs and try again.";
                    break;
                case 0x800706BA:
                case 0x800706BE:
                    message = "Microsoft Excel stopped during the export.";
                    break;
                default:
                    message = "The Excel export failed: " + ex.Message;
                    break;
            }
            return new Exception(message, ex);
        }
    }
}
