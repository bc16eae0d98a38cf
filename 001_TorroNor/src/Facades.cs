/// <summary>
/// One static slot per type T: Register adds or replaces the instance, and Instance returns it, or
/// null before any Register.
/// </summary>
public class Facades<T> where T : class {
	static DTKeyedByTypeCollection<object> facades = new DTKeyedByTypeCollection<object>();

	public static void Register(T instance) {
		int index = facades.GetIndexForKey<T>();
		if(index < 0) {
			facades.Add(instance);
		} else {
			facades[index] = instance;
		}
	}
	
	public static T Instance {
		get {
			int index = facades.GetIndexForKey<T>();
			if(index >= 0) {
				return facades.Find<T>();
			}
			return null;
		}
	}
}
