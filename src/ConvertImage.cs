/*
 * Turns a .NET Image into an OLE IPictureDisp through AxHost's protected static converter, which
 * only a subclass can reach.
 */
using System;
using System.Drawing;

namespace FMOfficeAddIn
{
    public sealed class ConvertImage : System.Windows.Forms.AxHost
    {
        private ConvertImage()
            : base(null)
        {
        }

        public static stdole.IPictureDisp Convert(Image image)
        {
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
