// Stand-in for the Unity engine (TextMesh Pro's TextMeshProUGUI), used to build and run the
// scripts under Mono.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        [SerializeField] string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }
}
