using System.Drawing;
using System.IO;

namespace Automation.Common
{
    public static class Global
    {
        /// <summary>Loads an image from the Images folder beside the program.</summary>
        public static Image GetImage(string fileName)
        {
            return Image.FromFile(Path.Combine(Routines.GetApplicationPath(), "Images", fileName));
        }
    }
}
