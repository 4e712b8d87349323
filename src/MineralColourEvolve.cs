using UnityEngine;

public class MineralColourEvolve : MonoBehaviour
{
	public MineralDrift.Magic magic;
	public float period = 1.0f;
	private SpriteRenderer sprite;

	public void OnSpawned()
	{
		sprite = gameObject.GetComponent<SpriteRenderer>();
	}

	public void Update()
	{
		switch (magic) {
		case MineralDrift.Magic.None:
			break;
			
		case MineralDrift.Magic.SlowTime:
		case MineralDrift.Magic.StopTime:
		case MineralDrift.Magic.ReverseTime:
			// The hue cycles once per period while the mineral carries any time power; at time 2.5
			// with a period of 1 the hue is 0.5.
			float t = MobiusTime.time / period;
			t = t % 1f;
			sprite.color = HSBColor.ToColor (t, 1f, 1f, 1f);
			break;
		}
	}
}
