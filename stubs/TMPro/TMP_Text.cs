// Stand-in for TextMeshPro: a text component that only holds its string.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }
}
