using System.Collections.Generic;

/// <summary>
/// First-in first-out store of reusable objects. Get gives the default value (null) when it is empty.
/// </summary>
public class ObjectPool<T> {
	private readonly Queue<T> items = new Queue<T>();

	public int Count { get { return items.Count; } }

	public void Add(T item) {
		items.Enqueue(item);
	}

	public T Get() {
		return items.Count > 0 ? items.Dequeue() : default(T);
	}
}
