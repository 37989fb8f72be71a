// One bone influence on a vertex: the bone's weight and its index.
public class wtable {
	public float						weight;
	public int							id;
}
