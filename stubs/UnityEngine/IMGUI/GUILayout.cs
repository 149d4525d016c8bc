// Stand-in for Unity's GUILayout (UnityEngine.dll, IMGUI module): the auto-layout controls the
// scripts draw in OnGUI, recorded by GuiHost; layout groups and options keep no geometry.
namespace UnityEngine
{
    public static class GUILayout
    {
        // Draws the window's title and its contents (the function, called with the id) at once.
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GuiHost.Draw("Window: " + text);
            func(id);
            return screenRect;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        // Nothing scrolls without a mouse: the view stays where the caller keeps it.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GuiHost.Button(text);
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GuiHost.Draw("Label: " + text);
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
            GuiHost.Draw("Box: " + text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GuiHost.Toggle(value, text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GuiHost.TextControl("TextField", text);
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            return GuiHost.TextControl("TextArea", text);
        }

        public static void Space(float pixels)
        {
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }
    }
}
