using UnityEngine;

/// <summary>
/// Script for making objects transparent when it is in the way of camera to the target
/// </summary>
public class TransparentObstacle : MonoBehaviour 
{
	#region Fields

	/// <summary>
	/// The initial renderer (optional)
	/// </summary>
	[SerializeField]
	Renderer obstacleRenderer;

	/// <summary>
	/// The normal (opaque) material
	/// Taken from the initial renderer
	/// </summary>
	Material normalMaterial;

	#endregion
	#region TransparentMaterial

	/// <summary>
	/// The transparent material ID
	/// </summary>
	static int alphaID;

	/// <summary>
	/// The transparent material
	/// </summary>
	Material transparentMaterial;

	#endregion


	#region Unity Functions

	void Awake() 
	{
		if (obstacleRenderer != null)
		{
			// sharedMaterial is read rather than material so that no instance copy is made; Revert
			// puts this one back.
			normalMaterial = obstacleRenderer.sharedMaterial;
		}
		else
		{
			obstacleRenderer = this.renderer;
			normalMaterial = obstacleRenderer.sharedMaterial;
		}
	}

	#endregion


	#region Method

	/// <summary>
	/// Make the renderer material (affect the object) transparent
	/// </summary>
	/// <param name="alpha">Alpha value of the material (0 to 1)</param>
	public void ToTransparent(float alpha) 
	{
		if (transparentMaterial == null)
		{
			// Looked up by the opaque material's name under Resources/TransparentMaterials and
			// instantiated once per obstacle, so alpha changes stay local to it.
			transparentMaterial = (Material)Instantiate(Resources.Load<Material>("TransparentMaterials/" + normalMaterial.name));
			alphaID = Shader.PropertyToID("_Alpha");
		}

		obstacleRenderer.material = transparentMaterial;
		transparentMaterial.SetFloat(alphaID, alpha);
	}

	/// <summary>
	/// Revert back to the opaque material
	/// </summary>
	public void Revert()
	{
		if (normalMaterial != null)
		{
			obstacleRenderer.material = normalMaterial;
		}
	}

	#endregion
}
