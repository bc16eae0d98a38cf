// How a GUIObject is sized and placed on an anchored axis; offsetBegin is plain offsetting (the default).
public enum AnchorMode
{
	offsetBegin,
	Center,
	Stretch,
	Dock
}
