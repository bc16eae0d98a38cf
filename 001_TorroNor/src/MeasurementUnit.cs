// The unit of a GUIRect value: whole pixels, or a fraction of the group's size.
public enum MeasurementUnit
{
	Pixels,
	Percent
}
