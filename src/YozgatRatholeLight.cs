/*
 * A Drill whose spline-end step finishes immediately and does nothing.
 */
using System.Collections;

public class YozgatRatholeLight : Drill
{
	protected override IEnumerator _OnSplineEnded(int splineIndex)
	{
		yield break;
	}
}
