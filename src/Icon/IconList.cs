using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Icon
{
    /// <summary>
    /// The icons of the controls: blank 16x16 placeholders, the art being missing.
    /// </summary>
    public static class ControlIconList
    {
        public const int Open = 0, Remove = 1, Copy = 2, NewUpload = 3, Paste = 4, Note = 5, NoteComment = 6,
            Comment = 7, Date = 8, MoveDown = 9;

        public static readonly ImageList ImageList = Placeholders(10);

        internal static ImageList Placeholders(int count)
        {
            ImageList list = new ImageList();
            for (int i = 0; i < count; i++)
                list.Images.Add(new Bitmap(16, 16));
            return list;
        }
    }

    /// <summary>
    /// The shell's icons: blank 16x16 placeholders, the art being missing.
    /// </summary>
    public class ShellIconList
    {
        public const int Tick = 0, TickBlue = 1;
        private static readonly ShellIconList s_instance = new ShellIconList();

        private ShellIconList()
        {
            ImageList = ControlIconList.Placeholders(2);
        }

        public static ShellIconList InstanceOf()
        {
            return s_instance;
        }

        public ImageList ImageList { get; private set; }
    }
}
