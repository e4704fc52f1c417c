/*
 * Models one editable field of a record as a Property whose concrete subclass sets the kind of
 * value it holds and the CheckType that tags it. Each subclass keeps its value in a private typed
 * field behind the object-typed PropertyValue, and converts or drops what it is given.
 * IntPropertyValue, DoublePropertyValue and ImageName sit beside that value on the base class.
 * clone builds a fresh instance of the same subclass and copies the shared properties and the
 * backing value across. For properties named Image, the two stretch-mode properties decode the
 * stored bytes on every read and pick a display mode from the picture's size.
 */
using System;
using System.Drawing;
using System.IO;

namespace JSONEditor {
    public abstract class Property {

        /// <summary>
        /// Pixel bounds for the picture in a single-size row; a picture wider or taller than these
        /// is shown as Uniform.
        /// </summary>
        private int maxHeightSingleSizeRow = 30;
        private int maxWidthSingleSizeRow = 65;
        /// <summary>
        /// Pixel bounds for a double-size row, checked the same way by getStretchMode.
        /// </summary>
        private int maxHeightDoubleSizeRow = 70;
        private int maxWidthDoubleSizeRow = 150;
        public String PropertyName { get; set; }
        /// <summary>
        /// Set only by the subclass constructors and by clone; ComboBox is the one subclass whose
        /// type depends on a constructor argument.
        /// </summary>
        public CheckType PropertyType { get; protected set; }

        public abstract System.Object PropertyValue { get; set; }
        /// <summary>
        /// IntegerTextBox keeps this in step whenever an int is assigned to its PropertyValue.
        /// </summary>
        public int IntPropertyValue { get; set; }
        /// <summary>
        /// NumericUpDown reads its PropertyValue back from this field, so setting it directly also
        /// changes that value.
        /// </summary>
        public double DoublePropertyValue { get; set; }
        public String ImageName { get; set; }

        /// <summary>
        /// Computed on each read with no caching, so it always reflects the current image bytes.
        /// </summary>
        public String SingleSizeRowStretchMode {
            get
            {
                return getStretchMode("Single");
            }
        }

        public String DoubleSizeRowStretchMode
        {
            get
            {
                return getStretchMode("Double");
            }
        }

        public abstract Property clone();

        protected Property() {
            
        }

        /// <summary>
        /// Only the exact strings Single and Double are recognised; any other row size, or a
        /// property not named Image, yields None. For example, a 100 by 20 picture gives Uniform
        /// for Single, because 100 exceeds 65, and None for Double, because both sides fit within
        /// 150 by 70.
        /// </summary>
        private String getStretchMode(string RowSize)
        {
            if (PropertyName == "Image" && RowSize == "Single")
            {
                // A null value makes the MemoryStream constructor throw, and bytes that are not an
                // image make FromStream throw; both are swallowed, so the row falls back to None.
                try
                {
                    // The image is disposed as soon as its size has been read, since only the
                    // dimensions are needed.
                    using (System.Drawing.Image tempBitmap = System.Drawing.Image.FromStream(new MemoryStream(PropertyValue as byte[])))
                    {
                        int width = tempBitmap.Width;
                        int height = tempBitmap.Height;

                        if (width > maxWidthSingleSizeRow || height > maxHeightSingleSizeRow)
                        {
                            return "Uniform";
                        }
                    }
                }catch
                {
                }

                return "None";
            }
            else if (PropertyName == "Image" && RowSize == "Double")
            {
                try
                {
                    using (System.Drawing.Image tempBitmap = System.Drawing.Image.FromStream(new MemoryStream(PropertyValue as byte[])))
                    {
                        int width = tempBitmap.Width;
                        int height = tempBitmap.Height;

                        if (width > maxWidthDoubleSizeRow || height > maxHeightDoubleSizeRow)
                        {
                            return "Uniform";
                        }
                    }
                }
                catch
                {
                }

                return "None";
            }
            else
            {
                return "None";
            }
        }
    }

    public class ComboBox : Property 
    {
        Enum propertyValue;

        public ComboBox() : base() {
        }

        /// <summary>
        /// The argument picks which enum the setter parses strings into. Any other string leaves
        /// PropertyType at its default, and later string assignments are then ignored.
        /// </summary>
        public ComboBox(String comboBoxType) : base()
        {
            if (comboBoxType == "MouseModes")
            {
                PropertyType = CheckType.MouseModesComboBox;
            }
            else if (comboBoxType == "ScreenshotModes")
            {
                PropertyType = CheckType.ScreenshotModesComboBox;
            }
            else if (comboBoxType == "SetModes")
            {
                PropertyType = CheckType.SetModesComboBox;
            }
        }

        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }

            // A string is parsed case-insensitively into the enum that matches PropertyType. A
            // string naming no member makes Enum.Parse throw; the exception is swallowed and the
            // previous value stays. A non-string value is kept only if it is an Enum; otherwise
            // null is stored.
            set
            {
                try
                {
                    if (value is String)
                    {
                        if (PropertyType == CheckType.MouseModesComboBox)
                        {
                            propertyValue = (MouseModes)Enum.Parse(typeof(MouseModes), (String)value, true);
                        }
                        else if (PropertyType == CheckType.ScreenshotModesComboBox)
                        {
                            propertyValue = (ScreenshotModes)Enum.Parse(typeof(ScreenshotModes), (String)value, true);
                        }
                        else if (PropertyType == CheckType.SetModesComboBox)
                        {
                            propertyValue = (SetModes)Enum.Parse(typeof(SetModes), (String)value, true);
                        }
                    }
                    else
                    {
                        propertyValue = value as Enum;
                    }
                }catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uses the parameterless constructor and then copies PropertyType, so the clone parses
        /// strings into the same enum as the source.
        /// </summary>
        public override Property clone()
        {
            ComboBox clone = new ComboBox();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }

    public class TextBox : Property
    {
        string propertyValue;

        public TextBox() : base()
        {
            PropertyType = CheckType.TextBox;
        }

        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                // Any non-string value, including a number, is stored as null.
                propertyValue = value as string;
            }
        }

        public override Property clone()
        {
            TextBox clone = new TextBox();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            
            return clone;
        }
    }

    /// <summary>
    /// Holds a string just like TextBox; only its CheckType tag tells it apart from TextBox and
    /// CollapseButton.
    /// </summary>
    public class ExpandButton : Property
    {
        string propertyValue;

        public ExpandButton() : base()
        {
            PropertyType = CheckType.ExpandButton;
        }

        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                propertyValue = value as string;
            }
        }

        public override Property clone()
        {
            ExpandButton clone = new ExpandButton();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }

    public class CollapseButton : Property
    {
        string propertyValue;

        public CollapseButton() : base()
        {
            PropertyType = CheckType.CollapseButton;
        }

        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                propertyValue = value as string;
            }
        }

        public override Property clone()
        {
            CollapseButton clone = new CollapseButton();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }

    public class IntegerTextBox : Property
    {
        int propertyValue;

        public IntegerTextBox() : base()
        {
            PropertyType = CheckType.IntegerTextBox;
        }

        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                // Only a boxed int is accepted. Anything else, such as a long or a numeric string,
                // is ignored and the old value kept. An accepted value is also copied into
                // IntPropertyValue.
                if (value is int)
                {
                    propertyValue = (int)value;
                    IntPropertyValue = (int)value;
                }
            }
        }

        public override Property clone()
        {
            IntegerTextBox clone = new IntegerTextBox();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }

    public class NumericUpDown : Property
    {
        double propertyValue;

        public NumericUpDown() : base()
        {
            PropertyType = CheckType.NumericUpDown;
        }

        public override System.Object PropertyValue
        {
            get
            {
                // Returns a decimal built from DoublePropertyValue, not from the private field.
                return (decimal)DoublePropertyValue;
            }
            set
            {
                // The value must be a boxed decimal. Unboxing a boxed double or int as decimal
                // throws InvalidCastException, and null throws NullReferenceException. For
                // example, 2.5m is stored as the double 2.5 in both fields.
                propertyValue = (double)(decimal)value;
                DoublePropertyValue = (double)(decimal)value;
            }
        }

        public override Property clone()
        {
            NumericUpDown clone = new NumericUpDown();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }

    /// <summary>
    /// The image data of an image command; ImageName is its file name in the record.
    /// </summary>
    public class Image : Property
    {
        byte[] propertyValue;

        public Image() : base()
        {
            PropertyType = CheckType.Image;
        }

        /// <summary>
        /// Any value that is not a byte array is stored as null.
        /// </summary>
        public override System.Object PropertyValue
        {
            get
            {
                return propertyValue;
            }
            set
            {
                propertyValue = value as byte[];
            }
        }

        public override Property clone()
        {
            Image clone = new Image();
            clone.DoublePropertyValue = this.DoublePropertyValue;
            clone.ImageName = this.ImageName;
            clone.IntPropertyValue = this.IntPropertyValue;
            clone.PropertyName = this.PropertyName;
            clone.PropertyType = this.PropertyType;
            // The byte array is shared by reference with the source, so changing its contents in
            // place affects both objects.
            clone.propertyValue = this.propertyValue;
            clone.PropertyValue = this.PropertyValue;
            return clone;
        }
    }
}
