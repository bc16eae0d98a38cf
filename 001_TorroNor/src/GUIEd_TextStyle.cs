/*
 * Holds text-effect settings as inspector fields and mirrors them into a GUITextStyle Neuron. The
 * first Refresh generates the style from textstyle markup with two color children, and later calls
 * write each field into that existing style.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUIEd_TextStyle : MonoBehaviour
{
    public float aascale = 1.0f;
    public float edge = 0.0f;
    public float outline = 0.0f;
    public float outlinesize = 0.0f;
    public Color outlineColor = Color.black;
    public float glowx = 0.0f;
    public float glowy = 0.0f;
    public float glowstart = 0.0f;
    public float glowend = 0.0f;
    public Color glowColor = Color.black;

    [System.NonSerialized]
    public GUITextStyle _style = null;

    public void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (_style == null)
        {
            // The GameObject name plus the instance ID keeps style names apart for objects that
            // share a name.
            string xml = "<textstyle name=\"" + name + "_" + GetInstanceID() + "\" ";
            // Placeholder {7} is aascale, placed first in the markup but passed last in the
            // argument list.
            xml += string.Format(
                "aascale=\"{7}\" edge=\"{0}\" outline=\"{1}\" outlinesize=\"{2}\" glowx=\"{3}\" glowy=\"{4}\" glowstart=\"{5}\" glowend=\"{6}\">",
                edge, outline, outlinesize, glowx, glowy, glowstart, glowend, aascale
            );

            // These child names are the ones the update branch below looks up with getChild.
            xml += string.Format("<color name=\"outlineColor\" hash=\"{0}\"/>", GUIColor.ColorToHash(outlineColor));
            xml += string.Format("<color name=\"glowColor\" hash=\"{0}\"/>", GUIColor.ColorToHash(glowColor));

            xml += "</textstyle>";
            
            _style = TorroNor.Neuron.generate(xml) as GUITextStyle;
        }
        else
        {
            _style.setValue("aascale", aascale);
            _style.setValue("edge", edge);
            _style.setValue("outline", outline);
            _style.setValue("outlinesize", outlinesize);
            _style.setValue("glowx", glowx);
            _style.setValue("glowy", glowy);
            _style.setValue("glowstart", glowstart);
            _style.setValue("glowend", glowend);
            (_style.getChild("outlineColor") as GUIColor).color = outlineColor;
            (_style.getChild("glowColor") as GUIColor).color = glowColor;
        }
    }
}
