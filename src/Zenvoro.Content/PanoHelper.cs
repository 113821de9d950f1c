/*
 * Builds a Unity mesh around the origin, either a sphere or a cylinder with radius 1 by default,
 * whose arc spans a chosen number of degrees. GeneratePanoMesh lays the surface out in rows from
 * top to bottom. Each row is a band of two vertex lines joined by quads, and vertex, normal, UV
 * and index arrays are filled in one pass before the Mesh takes them. Normals face inward, and U
 * runs 0 to 1 over whatever arc is chosen.
 */
using UnityEngine;

namespace Zenvoro.Content
{
    public class PanoHelper
    {
        private static float DefaultRadius { get { return 1; } }
        private static int StripCount_Hori_Sphere { get { return 50; } }
        private static int StripCount_Vert_Sphere { get { return 50; } }
        private static int StripCount_Hori_Cylinder { get { return 50; } }
        private static int StripCount_Vert_Cylinder { get { return 20; } }        

        public static Mesh GeneratePanoMesh(PanoType forPanoType, float horizontalDegrees = 360, float? wRadius = null)
        {
            // Default becomes a sphere; a value that is neither Sphere nor Cylinder reaches the
            // default case and gets null.
            if (forPanoType == PanoType.Default)
            {
                forPanoType = PanoType.Sphere;
            }            

            switch (forPanoType)
            {
                case PanoType.Sphere:
                case PanoType.Cylinder:
                    {
                        var returnMesh = new Mesh();

                        // Folds the arc so 450 becomes 90 and 720 becomes 360; zero is left as is,
                        // and -90 stays -90 because C# % keeps the sign.
                        if (horizontalDegrees != 0)
                        {
                            var wInput = horizontalDegrees % 360;
                            horizontalDegrees = wInput == 0 ? 360 : wInput;
                        }

                        var radius = (wRadius == null) ? DefaultRadius : wRadius.Value;

                        // stripCountVert counts the angular columns across the arc, and
                        // stripCountHori counts the rows from top to bottom.
                        float stripCountVert = (forPanoType == PanoType.Cylinder) ? StripCount_Vert_Cylinder : StripCount_Vert_Sphere;
                        var stripCountHori = (forPanoType == PanoType.Cylinder) ? StripCount_Hori_Cylinder : StripCount_Hori_Sphere;
                        var stepTheta = (horizontalDegrees / stripCountVert) * Mathf.Deg2Rad;
                        // Each row holds its own top and bottom vertex at columns + 1 positions,
                        // so rows share no vertices: the sphere has 51 * 2 * 50 = 5100 and the
                        // cylinder 2100.
                        var wVCount = (((int)(stripCountVert + 1) * 2) * stripCountHori);
                        // There are six indices (two triangles) per column per row: 50 * 6 * 50 =
                        // 15000 for the sphere.
                        var totalTriangleCount = ((int)stripCountVert * 6) * stripCountHori;

                        var verts = new Vector3[wVCount];
                        var normals = new Vector3[wVCount];
                        var uvs = new Vector2[wVCount];
                        var tri = new int[totalTriangleCount];
                        var triIndex = 0;
                        var vertIndex = 0;
                        var high = Vector3.zero;
                        var low = Vector3.zero;

                        // tm and tp are the row's top and bottom as fractions of the height; V is
                        // flipped so the top samples v = 1.
                        for (float i = 0; i < stripCountHori; i++)
                        {
                            // theta
                            float tm = i / stripCountHori;
                            float tp = (i + 1) / stripCountHori;
                            var ut = 1f / stripCountVert;
                            var vt = 1f / stripCountVert;
                            var vm = 1f - tm;
                            var vp = 1f - tp;
                            float gamma_m, gamma_p;
                            float rm_gamma, rp_gamma;
                            float pm, pp;

                            if (forPanoType == PanoType.Cylinder)
                            {
                                // The height runs from +PI * r at tm = 0 to -PI * r at tp = 1.
                                // high and low sit on the axis at the row's heights, so normals
                                // point horizontally toward the axis.
                                var degreeCount = Mathf.PI * radius;
                                rm_gamma = radius;
                                rp_gamma = radius;
                                pm = (degreeCount - ((tm * degreeCount) * 2));
                                pp = (degreeCount - ((tp * degreeCount) * 2));

                                high.y = pm;
                                low.y = pp;
                            }
                            else
                            {
                                // Latitude runs from -PI/2 to PI/2, so row 0 starts at the top
                                // pole (height r, ring radius 0). high and low stay at the origin,
                                // so normals point to the centre.
                                gamma_m = Mathf.PI * (tm - .5f);
                                gamma_p = Mathf.PI * (tp - .5f);
                                rm_gamma = Mathf.Cos(-gamma_m) * radius;
                                rp_gamma = Mathf.Cos(-gamma_p) * radius;
                                pm = Mathf.Sin(-gamma_m) * radius;
                                pp = Mathf.Sin(-gamma_p) * radius;
                            }

                            // The loop is inclusive, so a full 360 arc puts the first and last
                            // positions at the same place with U values 0 and 1.
                            for (float j = 0; j <= stripCountVert; j++)
                            {
                                // pi
#pragma warning disable UNT0016 // User Numerics Calculation
                                Vector3 normal_m = new Vector3(Mathf.Sin(j * stepTheta) * rm_gamma, pm, Mathf.Cos(j * stepTheta) * rm_gamma);
#pragma warning restore UNT0016 // User Numerics Calculation
#pragma warning disable UNT0016 // User Numerics Calculation
                                Vector3 normal_m2 = new Vector3(Mathf.Sin(j * stepTheta) * rp_gamma, pp, Mathf.Cos(j * stepTheta) * rp_gamma);
#pragma warning restore UNT0016 // User Numerics Calculation

#pragma warning disable UNT0016 // User Numerics Calculation
                                Vector2 uv_m = new Vector2(j * ut, vm);
#pragma warning restore UNT0016 // User Numerics Calculation
#pragma warning disable UNT0016 // User Numerics Calculation
                                Vector2 uv_m2 = new Vector2(j * vt, vp);
#pragma warning restore UNT0016 // User Numerics Calculation
                                var vClosest = ((high) - normal_m);
                                var vFurthest = ((low) - normal_m2);

                                verts[vertIndex] = normal_m;
                                normals[vertIndex] = vClosest.normalized;
                                uvs[vertIndex++] = uv_m;

                                verts[vertIndex] = normal_m2;
                                normals[vertIndex] = vFurthest.normalized;
                                uvs[vertIndex++] = uv_m2;

                                if (j != 0)
                                {
                                    // n is this column's top vertex, i * (columns + 1) * 2 + j *
                                    // 2. For example, i = 0 and j = 1 give n = 2 and the triangles
                                    // 0,2,1 and 1,2,3.
                                    var n = (int)(j + (i + (i * stripCountVert))) * 2;

                                    tri[triIndex++] = n - 2;
                                    tri[triIndex++] = n;
                                    tri[triIndex++] = n - 1;

                                    tri[triIndex++] = n - 1;
                                    tri[triIndex++] = n;
                                    tri[triIndex++] = n + 1;
                                }
                            }
                        }

                        returnMesh.vertices = verts;
                        returnMesh.normals = normals;
                        returnMesh.uv = uvs;
                        returnMesh.triangles = tri;
                        returnMesh.name = forPanoType.ToString();
                        return returnMesh;
                    }
                default:
                    return null;
            }            
        }
    }    
}
