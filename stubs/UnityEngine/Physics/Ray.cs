// Stand-in for UnityEngine.Ray (Unity engine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        Vector3 originValue, directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin { get => originValue; set => originValue = value; }
        public Vector3 direction { get => directionValue; set => directionValue = value.normalized; }
        public Vector3 GetPoint(float distance) => originValue + directionValue * distance;
    }
}
