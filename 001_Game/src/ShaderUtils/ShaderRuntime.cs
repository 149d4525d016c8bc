/*
 * Where the game's scripts get their shaders. loader.Find gives the shader of that name through
 * Shader.Find. inGameRuntime tells editor-only code that the game's runtime is running, so it works
 * on instanced materials rather than shared ones.
 */
using UnityEngine;

namespace ShaderUtils
{
    public static class ShaderRuntime
    {
        public static ShaderLoader loader = new ShaderLoader();
        public static bool inGameRuntime;
    }

    public class ShaderLoader
    {
        public Shader Find(string name)
        {
            return Shader.Find(name);
        }
    }
}
