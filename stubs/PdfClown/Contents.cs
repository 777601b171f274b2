// Stand-in for the PDF Clown library: content objects and a walker over them
// (org.pdfclown.documents.contents). The walker goes over the content objects that it is handed;
// it parses no content stream.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using org.pdfclown.documents.contents.objects;
using org.pdfclown.documents.contents.xObjects;

namespace org.pdfclown.documents.contents.objects
{
    public abstract class ContentObject
    {
    }

    public class ContainerObject : ContentObject
    {
        public ContainerObject(IList<ContentObject> objects)
        {
            Objects = objects;
        }

        public IList<ContentObject> Objects { get; }
    }
}

namespace org.pdfclown.documents.contents.xObjects
{
    public abstract class XObject
    {
        protected XObject(SizeF size, Matrix matrix)
        {
            Size = size;
            Matrix = matrix;
        }

        public SizeF Size { get; }

        public Matrix Matrix { get; }
    }

    public sealed class ImageXObject : XObject
    {
        public ImageXObject(SizeF size, Matrix matrix) : base(size, matrix)
        {
        }
    }

    public sealed class FormXObject : XObject
    {
        public FormXObject(SizeF size, Matrix matrix) : base(size, matrix)
        {
        }
    }
}

namespace org.pdfclown.documents.contents
{
    public sealed class ContentScanner
    {
        private readonly IList<ContentObject> objects;
        private int index = -1;

        public ContentScanner(IList<ContentObject> objects)
        {
            this.objects = objects;
        }

        public bool MoveNext()
        {
            return ++index < objects.Count;
        }

        public ContentObject Current
        {
            get { return objects[index]; }
        }

        /// <summary>
        /// A walker over the objects inside the current container; null where the current object
        /// is no container.
        /// </summary>
        public ContentScanner ChildLevel
        {
            get
            {
                ContainerObject container = Current as ContainerObject;
                return container == null ? null : new ContentScanner(container.Objects);
            }
        }

        public GraphicsObjectWrapper CurrentWrapper
        {
            get { return Current as GraphicsObjectWrapper; }
        }

        /// <summary>
        /// A graphics object placed on the page, with its box.
        /// </summary>
        public class GraphicsObjectWrapper : ContentObject
        {
            public GraphicsObjectWrapper(RectangleF? box)
            {
                Box = box;
            }

            public RectangleF? Box { get; }
        }

        public sealed class XObjectWrapper : GraphicsObjectWrapper
        {
            public XObjectWrapper(RectangleF? box, XObject xObject) : base(box)
            {
                XObject = xObject;
            }

            public XObject XObject { get; }
        }
    }
}
