// Stand-in for the game loader assembly that the update server delivers and Driver loads
// (Assembly.Load, then the type LoaderDriver): it logs what Driver handed it.
using UnityEngine;

public class LoaderDriver : MonoBehaviour
{
    public void Setup(string cfgXml, string commonXml, bool isReload, object[] args)
    {
        string[] langList = args[6] as string[];
        Debug.Log("[LoaderDriver] Setup cfg.xml: " + cfgXml);
        Debug.Log("[LoaderDriver] Setup common.xml: " + commonXml);
        Debug.Log("[LoaderDriver] Setup language list: " + (langList == null ? 0 : langList.Length) + " lines, language " + args[5]);
    }
}
