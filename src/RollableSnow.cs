/*
 * Grows a rolling snowball while it moves over snow. Each physics step it places a ground probe
 * below the ball, scaled with its size, and checks for a Snow surface there. If one is found, the
 * ball grows by its horizontal travel since the previous step, its mass rises with size, and the
 * rolling sound's volume and pitch follow speed; off snow the sound is left unchanged.
 */
using UnityEngine;

public class RollableSnow : MonoBehaviour {
	[SerializeField] private float maxSize = 15;
	[SerializeField] private float baseMass = 1;
	[SerializeField] private float massMultiplier = 2;
	[SerializeField] private float rollVolumeChangeMultiplier = 3;
	[SerializeField, Range(0, 1f)]
	private float maxVolume = 0.5f;
    [SerializeField]
    private float pitchMultiplier = 2f;
	[Header("Growth Settings")]
	[SerializeField] private AnimationCurve growthOverScale;
	[Space, Header("Ground Detection")] 
	[SerializeField] private float groundCheckRadius = 0.5f;
    [SerializeField]
    private AudioSource rollSource;
    [SerializeField]
    private float minPitch;
	[SerializeField, Range(0, 1f)]
	private float minMovementCountsAsMoving;
	[SerializeField]
	private Transform groundCheckPoint;

	private Collider[] colsCached;

	private Vector3 previousPosition;
	private float initialScale;

	private float groundCheckDownDistance;

	private Rigidbody rb;

	private void Start() {
		rb = GetComponent<Rigidbody>();
		
		// The probe's starting local height is kept as an offset per unit of scale and is
		// multiplied by the current scale in FixedUpdate.
		groundCheckDownDistance = groundCheckPoint.localPosition.y;

		colsCached = new Collider[15];

		previousPosition = transform.position;
		initialScale = transform.localScale.x;
		rb.mass = baseMass;
	}

	private void Update() {
		groundCheckPoint.rotation = Quaternion.identity;
	}
	
	private void FixedUpdate() {
		groundCheckPoint.position = transform.position + new Vector3(0, groundCheckDownDistance * transform.localScale.x, 0);
		
		if (IsOnSnow()) {
			GrowBasedOnMovement();
		}
		
		// Updated even off snow, so travel made off snow is never counted as growth later.
		previousPosition = transform.position;
	}

	private bool IsOnSnow() {
		int hit = Physics.OverlapSphereNonAlloc(groundCheckPoint.position, groundCheckRadius, colsCached, LayerManager.GroundLayer);

		for (int i = 0; i < hit; i++) {
			if (colsCached[i].TryGetComponent(out Surface surface) && surface.GetSurfaceType() == SurfaceType.Snow) {
				return true;
			}
		}
		
		return false;
	}

	private void GrowBasedOnMovement() {
		Vector3 positionChange = (transform.position - previousPosition).WithoutYAxis();

		float moveMag = positionChange.magnitude;
		
		// Growth is travel times the curve value at the current scale, clamped between the
		// starting scale and maxSize; scale 2, travel 0.1 and curve value 0.5 give 2.05.
		float yeni = Mathf.Clamp(transform.localScale.x + moveMag * growthOverScale.Evaluate(transform.localScale.x), initialScale, maxSize);
		transform.localScale = new Vector3(yeni, yeni, yeni);

		float scale = yeni / initialScale;

		// At twice the starting scale with the default fields, mass is 1 + 1 × 2 = 3.
		rb.mass = baseMass + (scale - 1f) * massMultiplier;

		rollSource.volume = Mathf.MoveTowards(rollSource.volume, moveMag > minMovementCountsAsMoving ? maxVolume : 0f, Time.deltaTime * rollVolumeChangeMultiplier);
		rollSource.pitch = Mathf.Clamp01(minPitch + moveMag * pitchMultiplier);
	}
}
