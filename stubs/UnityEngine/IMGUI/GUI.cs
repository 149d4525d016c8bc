// Stand-in for Unity's GUI (UnityEngine.dll, IMGUI module): the fixed-position controls the scripts
// draw in OnGUI, recorded by GuiHost, and the GUI state they read and set.
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static Matrix4x4 s_Matrix = Matrix4x4.identity;
        private static Color s_ContentColor = Color.white;

        public static Matrix4x4 matrix
        {
            get { return s_Matrix; }
            set { s_Matrix = value; }
        }

        public static Color contentColor
        {
            get { return s_ContentColor; }
            set { s_ContentColor = value; }
        }

        // True once a control in the current pass has changed its value.
        public static bool changed { get; set; }

        public static bool Button(Rect position, string text)
        {
            return GuiHost.Button(text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return GuiHost.Button(text);
        }

        public static void Box(Rect position, string text)
        {
            GuiHost.Draw("Box: " + text);
        }

        // Makes the area of the window draggable by the mouse; there is no mouse here to drag it.
        public static void DragWindow(Rect position)
        {
        }

        internal static void ResetState()
        {
            s_Matrix = Matrix4x4.identity;
            s_ContentColor = Color.white;
            changed = false;
        }
    }
}
