// Stand-in for HALCON's operators (HALCON is not to be had here), part 1: the object model.
// HOperatorSet is split over Core.cs, Image.cs, Region.cs and Xld.cs; each operator has its one
// implementation there, which the object methods of HImage, HRegion and HXLDCont call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        static HObject Obj(IEnumerable<object> items) => new HObject(items);

        public static void GenEmptyObj(out HObject emptyObject) => emptyObject = Obj(new object[0]);

        public static void CountObj(HObject objects, out HTuple number) => number = objects.Need().Count;

        /// <summary>Objects by 1-based index.</summary>
        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            var items = objects.Need();
            objectSelected = Obj(index.V.Select(i =>
            {
                int k = Convert.ToInt32(i);
                return k >= 1 && k <= items.Count ? items[k - 1] : throw new HOperatorException("object index " + k + " out of range");
            }));
        }

        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
            => objectsConcat = Obj(objects1.Need().Concat(objects2.Need()));

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            var imgs = image.All<Img>().ToList();
            width = new HTuple(imgs.Select(i => i.W).ToArray());
            height = new HTuple(imgs.Select(i => i.H).ToArray());
        }

        /// <summary>The image with its domain set to the part of the region inside its old domain.</summary>
        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            var r = region.One<Rgn>();
            imageReduced = Obj(image.All<Img>().Select(i => i.WithDomain(RegionAlg.Combine(r, i.Dom, true))));
        }

        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
            => rectangle = Obj(new[] { Rgn.Rect((int)Math.Ceiling(row1.D), (int)Math.Ceiling(column1.D), (int)Math.Floor(row2.D), (int)Math.Floor(column2.D)) });
    }
}
