/*
 * Maps a UI object's type name to the ComponentBuilder that builds it. The shared table is filled
 * once, when the class is first used. It holds one instance per concrete builder, keyed by its
 * Type, plus "item" mapped to a second ContainerBuilder. Lookups go either through a BuildHelper's
 * type or through the prefix of a GameObject's name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI.Builder
{
    public abstract class ComponentBuilder
    {
        // 类型名, 即 BuildHelper.type 或 GameObject 名字中第一个 '_' 前的部分
        public const string TYPE_CONTAINER = "container";
        public const string TYPE_BUTTON = "button";
        public const string TYPE_IMAGE = "image";
        public const string TYPE_SCALE_IMAGE = "scaleimage";
        public const string TYPE_INPUT = "input";

        // BuildHelper.param 的取值
        public const string JSON_SHRINK = "shrink";
        public const string JSON_DEFERRED = "deferred";

        /// <summary>
        /// Built by the static initializer, so it is filled before any GetBuilder call can run.
        /// </summary>
        public static Dictionary<string, ComponentBuilder> typeBuilderDict = CreateTypeBuilderDict();

        public abstract string Type { get; }

        public abstract void Build(GameObject go, bool interactable);

        private static Dictionary<string, ComponentBuilder> CreateTypeBuilderDict()
        {
            Dictionary<string, ComponentBuilder> dict = new Dictionary<string, ComponentBuilder>();
            ComponentBuilder[] builders = { new ContainerBuilder(), new ButtonBuilder(), new ImageBuilder(), new ScaleImageBuilder(), new InputBuilder() };
            foreach (ComponentBuilder builder in builders)
            {
                // Indexer assignment, so a later builder with the same Type would replace an
                // earlier one instead of throwing.
                dict[builder.Type] = builder;
            }
            // KList 的列表项
            dict["item"] = new ContainerBuilder();
            return dict;
        }

        public static ComponentBuilder GetBuilder(BuildHelper helper)
        {
            // Indexer read: an unknown type throws KeyNotFoundException, unlike the name overload
            // below, which returns null.
            return typeBuilderDict[helper.type];
        }

        // 按名字中第一个 '_' 前的部分取, 如 "button_ok" 为按钮; 没有对应的返回 null
        public static ComponentBuilder GetBuilder(string name)
        {
            ComponentBuilder builder;
            // Split keeps the whole name when it has no '_', so "image" and "image_bg" both find
            // the image builder.
            typeBuilderDict.TryGetValue(name.Split('_')[0], out builder);
            return builder;
        }

        public static string GetParam(GameObject go)
        {
            BuildHelper helper = go.GetComponent<BuildHelper>();
            // Null when the object has no BuildHelper.
            return helper != null ? helper.param : null;
        }
    }
}
