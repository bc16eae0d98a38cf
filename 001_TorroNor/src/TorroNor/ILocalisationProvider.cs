// The framework's localisation interface, implemented by LocalisationNode; no caller uses it as a type.
namespace TorroNor
{
	public interface ILocalisationProvider
	{
	}
}
