using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
public class ProbeTmp {
	static string V(Vector3 v) { return "(" + v.x + "," + v.y + "," + v.z + ")"; }
	static string V(Vector2 v) { return "(" + v.x + "," + v.y + ")"; }
	[Fact]
	public void Probe() {
		var log = new System.Text.StringBuilder();
		GuiScene.Boot();
		Application.RegisterLogCallback((t, s, ty) => { if (ty != LogType.Log) log.AppendLine(ty + ": " + t + (ty == LogType.Exception ? s : "")); });
		GUIEd_Screen screen = GuiScene.Screen("MainMenu", s => s.localisationRoot = "MainMenu");
		GUIEd_Object play = GuiScene.Obj(screen, "play", o => { o.textid = "Play"; o.fontPack = GuiScene.Font; o.width = 200; o.height = 50; o.xoffset = 100; o.yoffset = 100; o.textalign = GUIObjectTextData.Alignment.RIGHT; o.textanchor = GUIObjectTextData.Anchor.BOTTOM; });
		GUIEd_Object raw = GuiScene.Obj(screen, "raw", o => { o.textid = "Nothing here at all"; o.fontPack = GuiScene.Font; o.width = 80; o.height = 100; });
		GuiScene.Start(screen);
		log.AppendLine("loaded " + Facades<TorroNorRoot>.Instance.LocalisationLoaded);
		foreach (var o in new[] { play, raw }) {
			var td = o._object.textData;
			log.AppendLine(o.name + " td=" + (td != null));
			if (td == null) continue;
			log.AppendLine(" text=" + td.GetLocalisedText() + " len=" + td.textLength + " bounds=" + td.TextBounds);
			var go = o._object.gameObject;
			foreach (Transform c in go.transform) {
				var mf = c.GetComponent<MeshFilter>();
				log.AppendLine(" child " + c.name + " pos=" + V(c.position) + " scale=" + V(c.localScale) + " verts=" + (mf == null || mf.mesh == null ? "-" : string.Join(" ", mf.mesh.vertices.Select(v => V(v)))));
			}
			for (int i = 0; i < td.textLength; i++) log.Append(" " + V(td.GetCharacterPosition(i)) + "/" + td.GetCharacterWidth(i));
			log.AppendLine();
		}
		play._object.guiText = "Shop";
		log.AppendLine("after: " + play._object.textData.GetLocalisedText() + " " + play._object.textData.textLength);
		foreach (Transform c in play._object.gameObject.transform) log.AppendLine(" child " + c.name + " " + c.gameObject.GetInstanceID() + " tr " + c.GetInstanceID() + " destroyed? " + (c.gameObject == null));
		Engine.Step(0.1f);
		foreach (Transform c in play._object.gameObject.transform) log.AppendLine(" child " + c.name + " " + c.gameObject.GetInstanceID() + " tr " + c.GetInstanceID() + " destroyed? " + (c.gameObject == null));
		File.WriteAllText("/tmp/probe.txt", log.ToString());
	}
}
