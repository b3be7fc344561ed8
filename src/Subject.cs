/*
 * Holds one scene subject: its Transform, plus a flat material, a render color and a flatSubject
 * transform that are hidden from the Inspector.
 */
using UnityEngine;

namespace IxdeRen
{
    [System.Serializable]
    public class Subject
    {
        public Transform transform;
        [HideInInspector]
        public Material flatMaterial;
        [HideInInspector]
        public Color renderColor;
        [HideInInspector]
        public Transform flatSubject;


    }
}
