using UnityEngine;

/// <summary>
/// An ellipsoid given by a center, three unit axes and one radius per axis. It is used to estimate
/// the on-screen footprint of an ad.
/// </summary>
internal sealed class ViewEllipse
{
    // A 3D position at the center of an ellipsoid
    internal Vector3 Center;
    // The vector directions corresponding to the three primary axes of the ellipsoid, expressed normalized and in world-space
    internal Vector3[] Axes;
    // Three scalar magnitudes, one for each normalized vector describing the degree of "thickness" of the ellipsoid
    internal Vector3 Scale;

    /// <summary>
    /// The default is a unit sphere at the origin, aligned with the world axes.
    /// </summary>
    internal ViewEllipse()
    {
        Center = Vector3.zero;
        Scale = Vector3.one;
        Axes = new Vector3[3] { Vector3.right, Vector3.up, Vector3.forward };
    }

    /// <summary>
    /// The axes array is stored as given, not copied, so later changes to it by the caller change
    /// this ellipsoid too.
    /// </summary>
    internal ViewEllipse( Vector3 center, Vector3[] normalizedAxes, Vector3 radii )
    {
        Center = center;
        Axes = normalizedAxes;
        Scale = radii;
    }
    /* Projects the ellipsoid onto the near plane of the specified camera's frustum
	* and returns the resulting conic in viewport scale
	*/
    internal Conic2D ProjectToEllipse( Camera camera )
    {
        // Compute the frustum dimensions at the center of the ellipsoid
        float halfRadFov = Mathf.Deg2Rad * camera.fov;
        // Horizontal field of view in radians, taken from the vertical one and the aspect ratio.
        // For example, a 60° vertical fov at aspect 16/9 gives about 91.5°.
        float frustumWidth = 2f * Mathf.Atan( Mathf.Tan( halfRadFov * 0.5f ) * camera.aspect );
        Vector3 cameraPosition = camera.transform.position;
        // Both frustum vectors span the whole near-plane rectangle in world units, so later
        // results are in fractions of its width and height.
        Vector3 frustumHorizonal = camera.transform.right.normalized * 2f * Mathf.Tan( frustumWidth * 0.5f ) * camera.nearClipPlane;
        Vector3 frustumVertical = camera.transform.up.normalized * 2f * Mathf.Tan( halfRadFov * 0.5f ) * camera.nearClipPlane;
        Plane horizon = new Plane( camera.transform.forward.normalized, camera.transform.position + camera.nearClipPlane * camera.transform.forward.normalized );

        // Compute the model/world and model/view matrix graph coefficients
        Vector3 b;
        Matrix3x3 A;
        float c = 0f;
        // Gives the implicit form x·A·x + b·x + c = 0 of the ellipsoid surface, which the
        // projection below is built on.
        ComputeQuadraticTerms( out A, out b, out c );

        Vector3 a_b = A * cameraPosition;
        float bsqr_c = Vector3.Dot( cameraPosition, a_b );
        float ba = Vector3.Dot( b, cameraPosition );
        // Rays from the camera that just graze the ellipsoid satisfy H·H − W·A = 0. This term is
        // W.
        float Hsqr_subtractor = 4f * (bsqr_c + ba + c);       // W in the equation H^2 - W
        Vector3 H = b + 2f * a_b;

        // Compute the projection matrix graph coefficients
        Matrix3x3 B = Matrix3x3.OuterProduct( H, H ) - Hsqr_subtractor * A;

        // Compute the unit-scaled projection matrix graph coefficients
        Vector3 Bu = B * frustumHorizonal;
        Vector3 Bv = B * frustumVertical;
        Vector3 Bo = B * horizon.normal;
        // This is the signed distance from the camera to the near plane, negated, so it scales the
        // plane-normal terms to match the camera-origin formulation.
        float d = -horizon.GetDistanceToPoint( cameraPosition );

        // Compute the 'bounding' quadratic matrix graph coefficients
        Matrix2x2 D = Matrix2x2.Identity();
        Vector2 Dc; Dc = new Vector2();

        D.SetElement( 0, 0, Vector3.Dot( frustumHorizonal, Bu ) );
        D.SetElement( 0, 1, Vector3.Dot( frustumHorizonal, Bv ) );
        D.SetElement( 1, 1, Vector3.Dot( frustumVertical, Bv ) );
        // D is symmetric, so the lower off-diagonal entry mirrors the upper one.
        D.SetElement( 1, 0, D.GetElement( 0, 1 ) );
        Dc[0] = 2f * d * Vector3.Dot( frustumHorizonal, Bo );
        Dc[1] = 2f * d * Vector3.Dot( frustumVertical, Bo );
        float De = d * d * Vector3.Dot( horizon.normal, Bo );

        // Move the result from unit to viewport scale
        Conic2D substantiation = new Conic2D();
        substantiation.TryFit( D, Dc, De );
        // Moves the conic center from the centered unit range to the 0..1 viewport range; for
        // example, a center at (0,0) becomes (0.5,0.5).
        substantiation.Center += 0.5f * Vector2.one;
        return substantiation;
    }

    /* Returns the quadratic form terms of the ellipsoid: a 3x3 matrix, a vector and a constant.
	*/
    protected void ComputeQuadraticTerms( out Matrix3x3 A, out Vector3 b, out float g )
    {
        // Each axis is divided by its radius, so a radius of zero gives infinite terms.
        Vector3 a0 = Axes[0] / Scale[0], a1 = Axes[1] / Scale[1], a2 = Axes[2] / Scale[2];
        A = Matrix3x3.OuterProduct( a0, a0 ) + Matrix3x3.OuterProduct( a1, a1 ) + Matrix3x3.OuterProduct( a2, a2 );
        b = (-2f) * (A * Center);
        // Equals c = Cᵀ·A·C − 1, so that (x−C)ᵀ·A·(x−C) = 1 describes the surface.
        g = A.QuadraticForm( Center, Center ) - 1f;
    }
}
