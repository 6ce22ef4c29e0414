using System.Windows.Forms;

namespace KCDData
{
    public static class KCDData
    {
        /// <summary>
        /// The name of a virtual key code, e.g. 65 is "A".
        /// </summary>
        public static string GetKeyName(byte key) => ((Keys)key).ToString();
    }
}
