/*
 * Serializable data classes that together describe one labeled capture: file details, image size,
 * and one object with a 2D box, 3D dimensions, a location and a y rotation. The constructors
 * create every nested part, so a newly built Annotation has no null Source, Size or Object.
 * AnnotationList gathers several annotations into one list.
 */
using System;
using System.Collections.Generic;

namespace IxdeRen
{
    [Serializable]
    public class Annotation
    {
        public string folder;
        public string filename;
        public string path;
        public Source source;
        public Size size;
        public string segmented;
        /// <summary>
        /// Inside namespace IxdeRen, the name Object resolves to the class declared below, not to
        /// System.Object.
        /// </summary>
        public Object _object;

        public Annotation()
        {
            source = new Source();
            size = new Size();
            _object = new Object();
        }
    }

    [Serializable]
    public class AnnotationList
    {
        public List<Annotation> annotations;

        public AnnotationList()
        {
            annotations = new List<Annotation>();
        }
    }

    [Serializable]
    public class BndBox
    {
        /// <summary>
        /// Box corners are kept as strings, like most values here. This class sets no defaults, so
        /// they start out null.
        /// </summary>
        public string xmin;
        public string ymin;
        public string xmax;
        public string ymax;

        public BndBox() { }
    }

    [Serializable]
    public class Dimension3D
    {
        public string width;
        public string height;
        public string length;

        /// <summary>
        /// The default dimensions are zero, written as text.
        /// </summary>
        public Dimension3D(){
            width = "0.0";
            height = "0.0";
            length = "0.0";
        }

        public Dimension3D(UnityEngine.Vector3 fromVector){
            // The smaller of x and z becomes width and the larger becomes length. For example, (4,
            // 2, 1) gives width "1", height "2" and length "4". If x equals z, the else branch
            // runs and gives the same values.
            if (fromVector.x < fromVector.z)
            {
                // Concatenating with an empty string turns each float into text through its
                // ToString.
                width = "" + fromVector.x;
                height = "" + fromVector.y;
                length = "" + fromVector.z;
            }
            else
            {
                width = "" + fromVector.z;
                height = "" + fromVector.y;
                length = "" + fromVector.x;
            }
        }
    }

    [Serializable]
    public class Location3D
    {
        public string x;
        public string y;
        public string z;

        public Location3D(){
            x = "0.0";
            y = "0.0";
            z = "0.0";
        }

        public Location3D(UnityEngine.Vector3 fromVector){
            x = "" + fromVector.x;
            y = "" + fromVector.y;
            z = "" + fromVector.z;
        }
    }

    [Serializable]
    public class Object
    {
        public string name;
        public string truncation;
        public string occlusion;
        public string alpha;

        public BndBox bndbox;

        public Dimension3D dimension3D;

        public Location3D location3D;

        public string rotation_y;

        public Object()
        {
            bndbox = new BndBox();
            dimension3D = new Dimension3D();
            location3D = new Location3D();
        }
    }

    [Serializable]
    public class Size
    {
        /// <summary>
        /// Unlike the other classes here, the size values are ints, and they stay 0 until they are
        /// set.
        /// </summary>
        public int width;
        public int height;
        public int depth;

        public Size(){
        }
    }

    [Serializable]
    public class Source
    {
        public string database;
        public Source()
        {
        }
    }

}
