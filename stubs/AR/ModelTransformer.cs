// Stand-in for the armarkerless AR SDK: puts a model where the tracker's model-view matrix says
using UnityEngine;

public class ModelTransformer
{
	// mvm: a 4x4 column-major OpenGL model-view matrix (then the marker id). OpenGL looks down -z: z is flipped for Unity,
	// and x too for the mirrored front camera.
	public void transformModel (Transform model, float[] mvm, bool backCamera)
	{
		float[] f = { backCamera ? 1f : -1f, 1f, -1f };
		float[,] r = new float[3, 3];
		for (int i = 0; i < 3; i++) {
			for (int j = 0; j < 3; j++) {
				r[i, j] = f[i] * f[j] * mvm[j * 4 + i];
			}
		}
		model.localPosition = new Vector3 (f[0] * mvm[12], f[1] * mvm[13], f[2] * mvm[14]);
		model.localRotation = ToQuaternion (r);
	}

	static Quaternion ToQuaternion (float[,] r)
	{
		float trace = r[0, 0] + r[1, 1] + r[2, 2];
		float s;
		if (trace > 0f) {
			s = Mathf.Sqrt (trace + 1f) * 2f;
			return new Quaternion ((r[2, 1] - r[1, 2]) / s, (r[0, 2] - r[2, 0]) / s, (r[1, 0] - r[0, 1]) / s, 0.25f * s);
		}
		if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2]) {
			s = Mathf.Sqrt (1f + r[0, 0] - r[1, 1] - r[2, 2]) * 2f;
			return new Quaternion (0.25f * s, (r[0, 1] + r[1, 0]) / s, (r[0, 2] + r[2, 0]) / s, (r[2, 1] - r[1, 2]) / s);
		}
		if (r[1, 1] > r[2, 2]) {
			s = Mathf.Sqrt (1f + r[1, 1] - r[0, 0] - r[2, 2]) * 2f;
			return new Quaternion ((r[0, 1] + r[1, 0]) / s, 0.25f * s, (r[1, 2] + r[2, 1]) / s, (r[0, 2] - r[2, 0]) / s);
		}
		s = Mathf.Sqrt (1f + r[2, 2] - r[0, 0] - r[1, 1]) * 2f;
		return new Quaternion ((r[0, 2] + r[2, 0]) / s, (r[1, 2] + r[2, 1]) / s, 0.25f * s, (r[1, 0] - r[0, 1]) / s);
	}
}
