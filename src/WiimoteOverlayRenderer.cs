using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using WiiMouseUtils.WiimotesPipedComm;
using static WiiMouseUtils.WiimotesPipedComm.WiimotesData;
using System.Drawing.Drawing2D;
using Math3D;
using Matrix4F = Math3D.Matrix4F;

/// <summary>
/// Various drawing utilities
/// </summary>
static class WiimoteOverlayRenderer
{
    private static string cFontFamily;
    private static bool lFontFamilyError;

    #region Constructors/Destructors
    /// <summary>
    /// Static class constructor
    /// </summary>
    static WiimoteOverlayRenderer()
    {
      // The family is probed once here. If it cannot be created, a second family is used and
      // lFontFamilyError is set. DrawWiimoteState reads that flag to pick alternative captions.
      cFontFamily = StringDecoder.DecodeString(314267193);
      lFontFamilyError = false;
      try
      {
        FontFamily ff = new FontFamily(cFontFamily);
        // A constructor never returns null, so this evaluates to false. Failure is only detected
        // through the catch below.
        lFontFamilyError = ff == null;
      }
      catch
      {
        cFontFamily = StringDecoder.DecodeString(314267158);
        lFontFamilyError = true;
      }
    }
    #endregion //Constructors/Destructors

    #region Methods
    /// <summary>
    /// Draw labeled value
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontLabel">Font for label and value</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="value">Value of the parameter</param>
    /// <param name="maxWidth">Max width until words are wrapped</param>
    /// <returns>Bottom right of current value</returns>
    internal static Point DrawLabelValue(Graphics graphics, Font fontLabel, Point topLeft, string label, string value, int maxWidth)
    {
      Brush brushComputedValue = Brushes.White;

      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, brushComputedValue, topLeft);
      // The value is drawn one label line below, wrapped at maxWidth. The returned point is the
      // bottom-right corner of the value block, not of the label.
      topLeft.Y += (int)fontLabel.GetHeight();

      size = graphics.MeasureString(value, fontLabel, maxWidth);
      RectangleF rect = new RectangleF(topLeft.X, topLeft.Y, size.Width, size.Height);
      graphics.DrawString(value, fontLabel, Brushes.DarkGray, rect);


      // 10 px is the horizontal gap used between adjacent items throughout this class.
      topLeft.X += (int)(size.Width + 10);
      topLeft.Y += (int)size.Height;
      return topLeft;
    }

    /// <summary>
    /// Draw labeled values
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontValue">Font for value</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="values">Values to draw</param>
    /// <param name="colored">Values drawn in false color</param>
    /// <returns>Position after the drawn values</returns>
    internal static Point DrawToggleStates(Graphics graphics, Font fontValue, Point topLeft, string label, string[] values, bool[] colored)
    {
      Brush brushColored = Brushes.Red;
      Brush brushUncolored = Brushes.DarkGray;
      Brush brushLabel = Brushes.White;

      SizeF size = graphics.MeasureString(label, fontValue);
      graphics.DrawString(label, fontValue, brushLabel, topLeft);
      topLeft.Y += (int)fontValue.GetHeight();
      for (int i = 0; i < values.Length; i++)
      {
        // Values that contain this marker are drawn centred on a point half a line down, instead
        // of from the top-left corner. The horizontal advance stays the same either way.
        if (values[i].Contains(StringDecoder.DecodeString(314267162)))
        {
          using (StringFormat sf = new StringFormat())
          {
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            size = graphics.MeasureString(values[i], fontValue);
            Point textCenter = new Point(topLeft.X + (int)(size.Width / 2), topLeft.Y + (int)(fontValue.GetHeight() * 0.5f));
            // colored must have at least as many entries as values, or indexing throws.
            graphics.DrawString(values[i], fontValue, (colored[i] ? brushColored : brushUncolored), textCenter, sf);
            topLeft.X += (int)(size.Width + 10);
          }
        }
        else
        {
          size = graphics.MeasureString(values[i], fontValue);
          graphics.DrawString(values[i], fontValue, (colored[i] ? brushColored : brushUncolored), topLeft);
          // Only X advances, so the returned point is on the row below the label, right after the
          // last value.
          topLeft.X += (int)(size.Width + 10);

        }
      }
      return topLeft;
    }

    /// <summary>
    /// Draw labeled values
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontLabel">Font for label and descriptions</param>
    /// <param name="fontValue">Font for value</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="descriptions">Descriptions of the values</param>
    /// <param name="values">Values drawn below their descriptions</param>
    /// <returns>Position after the drawn values</returns>
    internal static Point DrawLabelTable(Graphics graphics, Font fontLabel, Font fontValue, Point topLeft, string label, string[] descriptions, string[] values)
    {
      Brush brushUncolored = Brushes.White;
      Brush brushDescription = Brushes.Gray;
      Brush brushValue = Brushes.DarkGray;

      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, brushUncolored, topLeft);
      topLeft.Y += (int)fontLabel.GetHeight();

      // Descriptions go on the row below the label and values on the row below that. Each column
      // is as wide as its description plus 10 px, so a value longer than its description can run
      // into the next column.
      Point valueLeft = topLeft;
      valueLeft.Y += (int)fontLabel.GetHeight();
      for (int i = 0; i < descriptions.Length; i++)
      {
        size = graphics.MeasureString(descriptions[i], fontLabel);

        graphics.DrawString(descriptions[i], fontLabel, brushDescription, topLeft);

        graphics.DrawString(values[i], fontValue, brushValue, valueLeft);

        topLeft.X += (int)(size.Width + 10);
        valueLeft.X += (int)(size.Width + 10);
      }
      // Returns the position after the last value on the value row, which is two label lines below
      // topLeft.
      return valueLeft;
    }

    /// <summary>
    /// Draw controls tilt as a point in a circle
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontLabel">Font for label</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="rectSize">Size of the drawn circle</param>
    /// <param name="tiltX">Tilt on x axis, [-1; 1], 0 means straight</param>
    /// <param name="tiltY">Tilt on y axis, [-1; 1], 0 means straight</param>
    /// <param name="tiltZ">Tilt on z axis, [-1; 1], changes the indicator size</param>
    /// <returns>Position after the drawn parameters</returns>
    internal static Point DrawAccelerometer(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, float tiltX, float tiltY, float tiltZ)
    {
      StringFormat stringFormat = new StringFormat();
      stringFormat.Alignment = StringAlignment.Center;
      stringFormat.LineAlignment = StringAlignment.Far;

      SmoothingMode oldSmooth = graphics.SmoothingMode;
      graphics.SmoothingMode = SmoothingMode.AntiAlias;
      try
      {
        tiltX = Clamp(tiltX);
        tiltY = Clamp(tiltY);
        tiltZ = Clamp(tiltZ);

        // The circle centre is placed rectSize/3 below topLeft, and the label sits above the
        // circle's top edge. This shift is undone below, so the returned Y matches the Y that came
        // in.
        topLeft.Y += (int)(rectSize / 3);
        float halfSize = rectSize / 2;
        // The indicator diameter grows with |tiltZ|, from rectSize/4 at z = 0 to 3·rectSize/8 at
        // |z| = 1. With rectSize 32 that is 8 to 12 px.
        float lenStickLine = rectSize / 8 * (2 + Math.Abs(tiltZ));
        // Keeps a visible dot of at least 1 px when rectSize is very small.
        if (lenStickLine < 1) lenStickLine = 1;
        float halfStickLine = lenStickLine / 2;
        graphics.DrawString(label, fontLabel, Brushes.DarkGray, new PointF(topLeft.X + halfSize, topLeft.Y - halfSize), stringFormat);
        topLeft.X += (int)halfSize;
        graphics.DrawEllipse(Pens.DarkGray, new RectangleF(topLeft.X - halfSize, topLeft.Y - halfSize, rectSize, rectSize));
        // The offset is scaled by (halfSize - halfStickLine), so at ±1 the dot touches the rim
        // without crossing it. Screen Y points down, so tiltY is subtracted to make a positive
        // tilt move up.
        using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.White)))
          graphics.FillEllipse(brush, new RectangleF(topLeft.X - halfStickLine + tiltX * (halfSize - halfStickLine), topLeft.Y - halfStickLine - tiltY * (halfSize - halfStickLine), lenStickLine, lenStickLine));
        // The returned X is past the circle, so X advances by 1.5·rectSize in total, including the
        // earlier halfSize.
        topLeft.X += (int)(rectSize * 1.0f);
        topLeft.Y -= (int)(rectSize / 3);
      }
      finally
      {
        graphics.SmoothingMode = oldSmooth;
        stringFormat.Dispose();
      }
      return topLeft;
    }

    /// <summary>
    /// Make tilt valid
    /// </summary>
    /// <param name="val">Tilt value</param>
    /// <returns>Tilt in [-1;1]</returns>
    internal static float Clamp(float val)
    {
      // NaN fails both comparisons and is returned unchanged.
      if (val > 1)
      {
        val = 1f;
      }
      if (val < -1)
      {
        val = -1f;
      }
      return val;
    }

    /// <summary>
    /// Draw a trigger value as a vertical bar
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontLabel">Font for label</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="rectSize">Height of the bar</param>
    /// <param name="value">Trigger value, [0; 1]</param>
    /// <returns>Position after the drawn parameters</returns>
    internal static Point DrawTriggerBar(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, float value)
    {
      StringFormat stringFormat = new StringFormat();
      stringFormat.Alignment = StringAlignment.Center;
      stringFormat.LineAlignment = StringAlignment.Far;

      // Uses the same layout as the stick: the label is centred over a slot rectSize wide. The bar
      // itself is lenStickLine wide and is shifted up by halfSize - 4.
      topLeft.Y += (int)(rectSize / 3);
      float halfSize = rectSize / 2;
      float lenStickLine = rectSize / 4;
      float halfStickLine = lenStickLine / 2;
      graphics.DrawString(label, fontLabel, Brushes.DarkGray, new PointF(topLeft.X + halfSize, topLeft.Y - halfSize), stringFormat);
      topLeft.X += (int)halfSize;
      topLeft.Y -= (int)halfSize - 4;
      using (Pen pen = new Pen(Color.FromArgb(128, Color.White)))
        graphics.DrawRectangle(pen, topLeft.X - halfStickLine, topLeft.Y - halfStickLine, lenStickLine, rectSize);
      // The fill grows upward from the bottom of the outline. With value 0.25 and rectSize 32, the
      // fill is 8 px high and starts 24 px below the outline top. value is not clamped, so
      // anything outside [0;1] draws outside the outline.
      using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.White)))
        graphics.FillRectangle(brush, topLeft.X - halfStickLine, topLeft.Y - halfStickLine + rectSize * (1 - value), lenStickLine, rectSize * value);
      stringFormat.Dispose();
      topLeft.X += (int)(rectSize * 0.5f);
      // Reverses the vertical shifts above so the caller gets back its original Y. The X advance
      // is halfSize + rectSize/2, which equals rectSize.
      topLeft.Y += (int)halfSize - 4 - (int)(rectSize / 3);
      return topLeft;
    }

    /// <summary>
    /// Draw analog stick position as a point in a circle
    /// </summary>
    /// <param name="graphics">Grahics to draw parameter into</param>
    /// <param name="fontLabel">Font for label</param>
    /// <param name="topLeft">Where to draw the text</param>
    /// <param name="label">Text with the values description</param>
    /// <param name="rectSize">Size of the drawn circle</param>
    /// <param name="tiltX">Stick x position, [-1; 1], 0 means centered</param>
    /// <param name="tiltY">Stick y position, [-1; 1], 0 means centered</param>
    /// <returns>Position after the drawn parameters</returns>
    internal static Point DrawStick(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, float tiltX, float tiltY)
    {
      StringFormat stringFormat = new StringFormat();
      stringFormat.Alignment = StringAlignment.Center;
      stringFormat.LineAlignment = StringAlignment.Far;

      // Same geometry as DrawAccelerometer, but with a fixed dot of rectSize/4 and without
      // clamping. Stick values outside [-1;1] put the dot outside the ring.
      topLeft.Y += (int)(rectSize / 3);
      float halfSize = rectSize / 2;
      float lenStickLine = rectSize / 4;
      float halfStickLine = lenStickLine / 2;
      graphics.DrawString(label, fontLabel, Brushes.DarkGray, new PointF(topLeft.X + halfSize, topLeft.Y - halfSize), stringFormat);
      topLeft.X += (int)halfSize;
      graphics.DrawEllipse(Pens.DarkGray, new RectangleF(topLeft.X - halfSize, topLeft.Y - halfSize, rectSize, rectSize));
      using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.White)))
        graphics.FillEllipse(brush, new RectangleF(topLeft.X - halfStickLine + tiltX * (halfSize - halfStickLine), topLeft.Y - halfStickLine - tiltY * (halfSize - halfStickLine), lenStickLine, lenStickLine));
      stringFormat.Dispose();
      topLeft.X += (int)(rectSize * 1.0f);
      topLeft.Y -= (int)(rectSize / 3);
      return topLeft;
    }

    /// <summary>
    /// Draw cube with accelerometer data
    /// </summary>
    /// <param name="graphics">Graphic context</param>
    /// <param name="left">Left position</param>
    /// <param name="top">Top position</param>
    /// <param name="cubeSizeHalf">Half of the size of the cube to draw</param>
    /// <param name="rotation">Rotation orientation matrix</param>
    internal static void DrawOrientationCube(Graphics graphics, int left, int top, float cubeSizeHalf, Matrix4F rotation)
    {
      // 0.3 and 0.2 give the cube's length and width, and the depth is fixed at 1.
      DrawCubeEdges(graphics, left, top, cubeSizeHalf, 0.3f, 0.2f, rotation, true);
    }

    /// <summary>
    /// Draw cube with accelerometer data
    /// </summary>
    /// <param name="graphics">Graphic context</param>
    /// <param name="left">Left position</param>
    /// <param name="top">Top position</param>
    /// <param name="cubeSizeHalf">Half of the size of the cube to draw</param>
    /// <param name="accelLength">Length of the cube</param>
    /// <param name="accelWidth">Width of the cube</param>
    /// <param name="rotation">Rotation orientation matrix</param>
    /// <param name="drawAxes">Whether the x and y axes are drawn</param>
    internal static void DrawCubeEdges(Graphics graphics, int left, int top, float cubeSizeHalf, float accelLength, float accelWidth, Matrix4F rotation, bool drawAxes)
    {
      // Each consecutive pair of entries is one line segment. 0-1 is the x axis, 2-3 the y axis,
      // and 4-11 are four lines from a point above the cube centre (z 0.75) to the corners of its
      // top face (z 0.6). DrawEdges relies on this pairing.
      Vector4F[] accelLines = new Vector4F[] { new Vector4F(0, 0, 0, 0), new Vector4F(0.3f, 0, 0, 0), //x
        new Vector4F(0, 0, 0, 0), new Vector4F(0, 0.3f, 0, 0),  //y
        new Vector4F(0, 0, 0.75f, 0), new Vector4F(-accelLength * 0.5f, -accelWidth * 0.5f, 0.6f, 0),
        new Vector4F(0, 0, 0.75f, 0), new Vector4F(-accelLength * 0.5f, accelWidth * 0.5f, 0.6f, 0),
        new Vector4F(0, 0, 0.75f, 0), new Vector4F(accelLength * 0.5f, accelWidth * 0.5f, 0.6f, 0),
        new Vector4F(0, 0, 0.75f, 0), new Vector4F(accelLength * 0.5f, -accelWidth * 0.5f, 0.6f, 0)
      };

      // CreateCubeVertices returns 24 vertices, which make 12 edge pairs, so 0..23 draws the whole
      // box. That box is scaled to accelLength × accelWidth × 1.
      DrawEdges(graphics, left, top, cubeSizeHalf, 0, 23, rotation, CreateCubeVertices(accelLength, accelWidth, 1), Color.LightBlue, 3.0f, 128);

      if (drawAxes)
      {
        // These index ranges have to match the pair layout of accelLines. The loop reads d and
        // d+1, so a range that starts on an odd index would pair the wrong endpoints.
        DrawEdges(graphics, left, top, cubeSizeHalf, 0, 1, rotation, accelLines, Color.Red, 2.0f, 96);
        DrawEdges(graphics, left, top, cubeSizeHalf, 2, 3, rotation, accelLines, Color.LightGreen, 2.0f, 96);
      }
      // accelLines.Length - 1 is 11, so the pairs (4,5), (6,7), (8,9) and (10,11) draw the apex
      // lines over the top face.
      DrawEdges(graphics, left, top, cubeSizeHalf, 4, accelLines.Length - 1, rotation, accelLines, Color.LightBlue, 3.0f, 128);
    }

    /// <summary>
    /// Builds the 12 edges of a box centred on the origin, each as a pair of unit-cube corners.
    /// Each axis is then scaled by half the requested extent, so x = 0.3 gives corners at ±0.15. W
    /// stays 1.
    /// </summary>
    internal static Vector4F[] CreateCubeVertices(float x, float y, float z)
    {
      Vector4F[] vectors = new Vector4F[] { 
        new Vector4F(-1, -1, -1, 1), new Vector4F(1, -1, -1, 1),
        new Vector4F(-1, 1, -1, 1), new Vector4F(1, 1, -1, 1),

        new Vector4F(-1, -1, 1, 1), new Vector4F(1, -1, 1, 1),
        new Vector4F(-1, 1, 1, 1), new Vector4F(1, 1, 1, 1),

        new Vector4F(-1, -1, -1, 1), new Vector4F(-1, -1, 1, 1),
        new Vector4F(-1, 1, -1, 1), new Vector4F(-1, 1, 1, 1),

        new Vector4F(-1, -1, -1, 1), new Vector4F(-1, 1, -1, 1),
        new Vector4F(-1, -1, 1, 1), new Vector4F(-1, 1, 1, 1),

        new Vector4F(1, -1, -1, 1), new Vector4F(1, -1, 1, 1),
        new Vector4F(1, 1, -1, 1), new Vector4F(1, 1, 1, 1),

        new Vector4F(1, -1, -1, 1), new Vector4F(1, 1, -1, 1),
        new Vector4F(1, -1, 1, 1), new Vector4F(1, 1, 1, 1)};

      // The unit cube spans -1 to 1, which is a width of 2. Halving the factors makes the final
      // extent equal to x, y and z.
      x *= 0.5f;
      y *= 0.5f;
      z *= 0.5f;

      for (int i = 0; i < vectors.Length; i++)
      {
        vectors[i].SetX(vectors[i].GetX() * x);
        vectors[i].SetY(vectors[i].GetY() * y);
        vectors[i].SetZ(vectors[i].GetZ() * z);
      }
      return vectors;
    }

    /// <summary>
    /// A simple perspective step that divides x and y by z/1.5 + 1. A point at z 0.75 is scaled by
    /// 1/1.5, so about 0.67. At z -1.5 the divisor becomes 0 and the result is infinite. At z = 0
    /// the point is left unchanged, which gives the same result as dividing by 1.
    /// </summary>
    internal static void PerspectiveDivide(ref Vector4F p)
    {
      if (p.GetZ() != 0)
      {
        p.SetX(p.GetX() / (p.GetZ() / 1.5f + 1));
        p.SetY(p.GetY() / (p.GetZ() / 1.5f + 1));
      }
    }

    /// <summary>
    /// Draws the segments (first, first+1), (first+2, first+3) and so on, up to lastVectorIndex.
    /// The range must cover an even count of vectors, and lastVectorIndex must be odd or vectors[d
    /// + 1] runs past the pair. Each point is rotated, perspective-divided and then scaled by size
    /// around (left, top). Z is not used for depth ordering.
    /// </summary>
    internal static void DrawEdges(Graphics graphics, int left, int top, float size, int firstVectorIndex, int lastVectorIndex, Matrix4F rotationMatrix, Vector4F[] vectors, Color color, float penWidth, int alpha)
    {
      using (Pen solidPen = new Pen(Color.FromArgb(alpha, color), penWidth))
      {
        for (int d = firstVectorIndex; d <= lastVectorIndex; d += 2)
        {
          Vector4F point = Matrix4F.Transform(rotationMatrix, vectors[d]);
          Vector4F pointNext = Matrix4F.Transform(rotationMatrix, vectors[d + 1]);
          PerspectiveDivide(ref point);
          PerspectiveDivide(ref pointNext);
          graphics.DrawLine(solidPen, new PointF(left + point.GetX() * size, top + point.GetY() * size), new PointF(left + pointNext.GetX() * size, top + pointNext.GetY() * size));
        }
      }
    }

    /// <summary>
    /// Draw motion plus orientation square
    /// </summary>
    /// <param name="graphics">Where to draw</param>
    /// <param name="fontLabel">Font for label</param>
    /// <param name="topLeft">Left top point</param>
    /// <param name="label">Label to draw</param>
    /// <param name="rectSize">Size of the square</param>
    /// <param name="rotation">Rotation orientation matrix</param>
    /// <param name="calibrating">Calibration state</param>
    /// <returns>Position after the drawn square</returns>
    internal static Point DrawMotionPlusPanel(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, WiiMouseUtils.WiimotesPipedComm.WiimotesData.Matrix4F rotation, CalibratingType calibrating)
    {
      Brush b = Brushes.White;

      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, b, topLeft);
      // The extra 5 px is a gap between caption and square. It is removed again together with the
      // font height before returning, so the next panel starts on the same row.
      topLeft.Y += (int)fontLabel.GetHeight();
      topLeft.Y += 5;
      string calibratingText = "";
      switch (calibrating)
      {
        case CalibratingType.Calibrating:
          calibratingText = StringDecoder.DecodeString(314267117);
          break;
        case CalibratingType.CalibrationDone:
          calibratingText = StringDecoder.DecodeString(314267128);
          break;
        default:
          break;
      }
      if (calibratingText.Length > 0)
      {
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        // This text is drawn before the frame and the cube, so the cube lines are painted over it.
        graphics.DrawString(calibratingText, fontLabel, b, topLeft.X + rectSize / 2, topLeft.Y + rectSize / 2, sf);
        sf.Dispose();
      }

      graphics.DrawRectangle(Pens.DarkGray, new Rectangle(topLeft.X, topLeft.Y, (int)rectSize, (int)rectSize));
      // The rotation arrives as the pipe-data matrix type and is converted to the Math3D type that
      // DrawCubeEdges needs. The cube's half-size equals half the square, so its unit extents fit
      // inside the frame.
      DrawOrientationCube(graphics, topLeft.X + (int)rectSize / 2, topLeft.Y + (int)rectSize / 2, (int)rectSize / 2, (Matrix4F)WiiMouseUtils.WiimotesPipedComm.WiimotesData.Matrix4F.ToObject(rotation, typeof(Matrix4F)));

      topLeft.X += (int)rectSize + 10;
      topLeft.Y -= (int)fontLabel.GetHeight() + 5;

      return topLeft;
    }

    /// <summary>
    /// Draw IR sensor point
    /// </summary>
    /// <param name="graphics">Where to draw</param>
    /// <param name="area">Where to draw</param>
    /// <param name="sensor">Sensor</param>
    /// <param name="color">Indicator color</param>
    /// <param name="indicatorSize">Indicator size</param>
    internal static void DrawIrSensor(Graphics graphics, Rectangle area, IRSensor sensor, Color color, float indicatorSize)
    {
      if (sensor.Found)
      {
        color = Color.FromArgb(128, color);
        // Location is treated as a fraction of the area in each axis, with 0..1 mapping to the
        // rectangle's edges.
        PointF topLeft = new PointF(area.Left + area.Width * sensor.Location.X, area.Top + area.Height * sensor.Location.Y);
        if (sensor.Size != 0)
        {
          // Sensor size enlarges the dot linearly. Size 15 doubles the base diameter.
          indicatorSize *= 1 + sensor.Size / 15f;
        }
        using (SolidBrush brush = new SolidBrush(color))
          graphics.FillEllipse(brush, new RectangleF(topLeft.X - indicatorSize / 2, topLeft.Y - indicatorSize / 2, indicatorSize, indicatorSize));
      }
    }

    /// <summary>
    /// Draw Wiimote IR casting and wiimote rotation
    /// </summary>
    /// <param name="graphics">Graphis context to draw to</param>
    /// <param name="fontLabel">Text style to draw caption</param>
    /// <param name="topLeft">Position</param>
    /// <param name="label">Caption</param>
    /// <param name="rectSize">Height of the drawn area</param>
    /// <param name="pointerX">Pointer x</param>
    /// <param name="pointerY">Pointer y</param>
    /// <param name="pointerRotation">Pointer rotation</param>
    /// <param name="indicator1">Indicator 1</param>
    /// <param name="indicator2">Indicator 2</param>
    /// <param name="indicator3">Indicator 3</param>
    /// <param name="indicator4">Indicator 4</param>
    /// <returns>Position after the drawn area</returns>
    internal static Point DrawIrPointer(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, float pointerX, float pointerY, float pointerRotation, IRSensor indicator1, IRSensor indicator2, IRSensor indicator3, IRSensor indicator4)
    {
      Brush b = Brushes.White;

      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, b, topLeft);
      topLeft.Y += (int)fontLabel.GetHeight();
      topLeft.Y += 5;
      // The width is the height scaled by 1024/768 to give a 4:3 field. With rectSize 120 that is
      // 160 × 120. The int cast happens before multiplying.
      Rectangle rect = new Rectangle(topLeft.X, topLeft.Y, (int)rectSize * 1024 / 768, (int)rectSize);
      graphics.DrawRectangle(Pens.DarkGray, rect);

      float indicatorSize = Math.Min(rect.Width, rect.Height) * 0.1f;

      // The clip keeps dots and the rotation line that fall outside the field from drawing over
      // neighbouring panels. ResetClip removes any clip the caller had set as well.
      graphics.SetClip(rect);
      DrawIrSensor(graphics, rect, indicator1, Color.Blue, indicatorSize * 0.5f);
      DrawIrSensor(graphics, rect, indicator2, Color.Green, indicatorSize * 0.5f);
      DrawIrSensor(graphics, rect, indicator3, Color.Orange, indicatorSize * 0.5f);
      DrawIrSensor(graphics, rect, indicator4, Color.Red, indicatorSize * 0.5f);
      PointF pointer = new PointF(rect.Left + rect.Width * pointerX, rect.Top + rect.Height * pointerY);
      graphics.FillEllipse(Brushes.White, new RectangleF(pointer.X - indicatorSize / 2, pointer.Y - indicatorSize / 2, indicatorSize, indicatorSize));
      // pointerRotation is used in radians. The line is twice the dot diameter long and starts at
      // the pointer centre.
      graphics.DrawLine(Pens.White, pointer, new PointF(pointer.X + (float)Math.Cos(pointerRotation) * indicatorSize * 2, pointer.Y + (float)Math.Sin(pointerRotation) * indicatorSize * 2));
      graphics.ResetClip();

      topLeft.X += rect.Width + 10;
      topLeft.Y -= (int)fontLabel.GetHeight() + 5;
      return topLeft;

    }

    /// <summary>
    /// Draw balance boards center of gravity
    /// </summary>
    /// <param name="graphics">Graphis context to draw to</param>
    /// <param name="fontLabel">Text style to draw caption</param>
    /// <param name="topLeft">Position</param>
    /// <param name="label">Caption</param>
    /// <param name="rectSize">Height of the drawn area</param>
    /// <param name="centerOfGravityX">Center of gravity x</param>
    /// <param name="centerOfGravityY">Center of gravity y</param>
    /// <param name="calibrating">Whether the board is calibrating</param>
    /// <returns>Position after the drawn area</returns>
    internal static Point DrawBalanceBoardCenter(Graphics graphics, Font fontLabel, Point topLeft, string label, float rectSize, float centerOfGravityX, float centerOfGravityY, bool calibrating)
    {
      Brush b = Brushes.White;

      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, b, topLeft);
      topLeft.Y += (int)fontLabel.GetHeight();
      topLeft.Y += 5;
      // The width is scaled by 43/24 to match the 21.5 : 12 half-ranges used below. With rectSize
      // 96 the area is 172 × 96.
      Rectangle rect = new Rectangle(topLeft.X, topLeft.Y, (int)(rectSize * 43.0f / 24.0f), (int)rectSize);
      graphics.DrawRectangle(Pens.DarkGray, rect);

      float indicatorSize = Math.Min(rect.Width, rect.Height) * 0.1f;

      graphics.SetClip(rect);

      // Horizontal and vertical line
      using (Pen dashPen = new Pen(Color.DarkGray,1.0f))
      {
          dashPen.DashStyle = DashStyle.Dash;
          graphics.DrawLine(dashPen, rect.Left + rect.Width / 2, rect.Top, rect.Left + rect.Width / 2, rect.Bottom);
          graphics.DrawLine(dashPen, rect.Left, rect.Top + rect.Height / 2, rect.Right, rect.Top + rect.Height / 2);
      }


      // The centre of gravity is normalised by half-ranges 21.5 and 12 and clamped to [-1;1], then
      // mapped to 0..1 across the rect. For example x = 10.75 gives 0.5 and lands at three
      // quarters of the width.
      centerOfGravityX = Clamp(centerOfGravityX / 21.5f);
      centerOfGravityY = Clamp(centerOfGravityY / 12);
      PointF circleCenter = new PointF(rect.Left + rect.Width * (centerOfGravityX + 1) / 2, rect.Top + rect.Height * (centerOfGravityY + 1) / 2);

      graphics.FillEllipse(Brushes.LightBlue, new RectangleF(circleCenter.X - indicatorSize / 2, circleCenter.Y - indicatorSize / 2, indicatorSize, indicatorSize));
      if (calibrating)
      {
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        graphics.DrawString(StringDecoder.DecodeString(314267117), fontLabel, Brushes.White, rect.Left + rect.Width / 2f, rect.Top + rect.Height * 0.25f, sf);
        sf.Dispose();
      }
      graphics.ResetClip();

      topLeft.X += rect.Width + 10;
      topLeft.Y -= (int)fontLabel.GetHeight() + 5;
      return topLeft;
    }


    /// <summary>
    /// Draw wiimote battery value
    /// </summary>
    /// <param name="graphics">Graphis context to draw to</param>
    /// <param name="fontLabel">Text style to draw caption</param>
    /// <param name="topLeft">Position</param>
    /// <param name="label">Caption</param>
    /// <param name="value">Battery level</param>
    /// <param name="minValue">Minimal value of Battery level</param>
    /// <param name="maxValue">Maximal value of battery level</param>
    /// <returns>Top left of the bar</returns>
    internal static Point DrawBatteryBar(Graphics graphics, Font fontLabel, Point topLeft, string label, float value, float minValue, float maxValue)
    {
      Brush b = Brushes.White;
      SizeF size = graphics.MeasureString(label, fontLabel);
      graphics.DrawString(label, fontLabel, b, topLeft);
      topLeft.Y += (int)fontLabel.GetHeight();

      Rectangle area = new Rectangle(topLeft.X, topLeft.Y + (int)(fontLabel.GetHeight() * 0.25f), 100, (int)(fontLabel.GetHeight() * 0.5f));
      graphics.DrawRectangle(Pens.DarkGray, area);
      // The fraction is (value - min) / max, not divided by (max - min). These agree only when
      // minValue is 0, which is how DrawWiimoteState calls it. The value is not clamped.
      graphics.FillRectangle(Brushes.DarkGray, new RectangleF(area.Left, area.Top, area.Width * ((value - minValue) / maxValue), area.Height));
      return topLeft;
    }

    /// <summary>
    /// Draw the complete state of a wiimote and its extensions
    /// </summary>
    /// <param name="graphics">Graphis context to draw to</param>
    /// <param name="area">Area to fill</param>
    /// <param name="data">Current wiimote data</param>
    /// <param name="deviceInfo">Device information</param>
    internal static void DrawWiimoteState(Graphics graphics, Rectangle area, WiimoteData data, WiimoteDeviceInfo deviceInfo)
    {
      using (Font fontLabel = new Font(cFontFamily, 14f, GraphicsUnit.Pixel))
      {
        using (Font fontValue = new Font(StringDecoder.DecodeString(314267091), 14f, GraphicsUnit.Pixel))
        {
          float labelHeight = fontLabel.GetHeight();
          // Value height is measured from the label font too. Both fonts are 14 px, so the spacing
          // is the same either way.
          float valueHeight = fontLabel.GetHeight();
          // A standard row is a label line plus a value line, with one extra label line as a gap.
          float lineHeight = labelHeight * 2 + valueHeight;
          float stickSize = labelHeight * 2;
          graphics.FillRectangle(Brushes.Black, area);
          Point topLeft = new Point(10, 10);

          if (deviceInfo.HIDDevicePath != null && deviceInfo.HIDDevicePath.Length > 0)
          {
            Point pathEnd = DrawLabelValue(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314267053), deviceInfo.HIDDevicePath, area.Width - area.Left);
            // pathEnd.Y is already an absolute bottom, so the next row starts one value line below it.
            topLeft.Y = pathEnd.Y + (int)valueHeight;
          }
          DrawBatteryBar(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314267068), data.BatteryLevel, 0f, 100f);
          topLeft.Y += (int)lineHeight;

          if (data.HasBalanceBoard)
          {
            DrawToggleStates(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314267016),
              new string[] { StringDecoder.DecodeString(314266980), StringDecoder.DecodeString(314266987) },
              new bool[] { data.BalanceBoardButton, data.BalanceBoardLed });
            topLeft.Y += (int)lineHeight;
            Point weightsEnd = DrawLabelTable(graphics, fontLabel, fontValue, topLeft, StringDecoder.DecodeString(314267005),
              new string[] {
                StringDecoder.DecodeString(314266961),
                StringDecoder.DecodeString(314266915),
                StringDecoder.DecodeString(314266940),
                StringDecoder.DecodeString(314266888),
                StringDecoder.DecodeString(314266854) },
              new string[] {
                string.Format(StringDecoder.DecodeString(314266879), data.BalanceBoardKg),
                string.Format(StringDecoder.DecodeString(314266879), data.BalanceBoardKgTopLeftKg),
                string.Format(StringDecoder.DecodeString(314266879), data.BalanceBoardKgTopRightKg),
                string.Format(StringDecoder.DecodeString(314266879), data.BalanceBoardKgBottomLeftKg),
                string.Format(StringDecoder.DecodeString(314266879), data.BalanceBoardKgBottomRightKg) });
            // The weights table is two lines tall, so the next row is placed relative to the
            // table's returned bottom and not by a fixed step.
            topLeft.Y = weightsEnd.Y + (int)lineHeight;
          }

          if (data.HasWiimote)
          {
            Point buttonsEnd = DrawToggleStates(graphics, fontLabel, topLeft,
              data.MotionPlusBuiltIn ? StringDecoder.DecodeString(314266846) : StringDecoder.DecodeString(314266824),
              new string[] {
                StringDecoder.DecodeString(314266795),
                StringDecoder.DecodeString(314266803),
                StringDecoder.DecodeString(314266811),
                StringDecoder.DecodeString(314266755),
                StringDecoder.DecodeString(314266763),
                StringDecoder.DecodeString(314266771),
                StringDecoder.DecodeString(314266779),
                StringDecoder.DecodeString(314266732),
                StringDecoder.DecodeString(314266743),
                StringDecoder.DecodeString(314266744),
                StringDecoder.DecodeString(314266701) },
              new bool[] {
                data.WiimoteButtonA,
                data.WiimoteButtonB,
                data.WiimoteButton1,
                data.WiimoteButton2,
                data.WiimoteButtonMinus,
                data.WiimoteButtonPlus,
                data.WiimoteButtonHome,
                data.WiimoteDPadUp,
                data.WiimoteDPadDown,
                data.WiimoteDPadLeft,
                data.WiimoteDPadRight });
            // The tilt circle is placed right after the last button on the same row, using the
            // point returned by DrawToggleStates.
            DrawAccelerometer(graphics, fontLabel, buttonsEnd, StringDecoder.DecodeString(314266705), stickSize, data.WiimoteAccelX, data.WiimoteAccelY, data.WiimoteAccelZ);
            topLeft.Y += (int)lineHeight;
            DrawToggleStates(graphics, fontLabel, topLeft,
              data.MotionPlusBuiltIn ? StringDecoder.DecodeString(314266673) : StringDecoder.DecodeString(314266661),
              new string[] {
                lFontFamilyError ? StringDecoder.DecodeString(314266649) : StringDecoder.DecodeString(314266632),
                lFontFamilyError ? StringDecoder.DecodeString(314268659) : StringDecoder.DecodeString(314268654),
                StringDecoder.DecodeString(314268608),
                StringDecoder.DecodeString(314268629),
                StringDecoder.DecodeString(314268638),
                StringDecoder.DecodeString(314268579),
                StringDecoder.DecodeString(314268596),
                StringDecoder.DecodeString(314268552) },
              new bool[] {
                data.WiimoteSoundsRunning > 0,
                data.WiimoteRumble,
                data.WiimoteLed1,
                data.WiimoteLed2,
                data.WiimoteLed3,
                data.WiimoteLed4,
                data.MotionPlusBuiltIn,
                data.MotionPlusAvailable,
                data.MotionPlusBuiltIn });
            topLeft.Y += (int)lineHeight;
          }

          if (data.HasNunchuk)
          {
            Point nunchukEnd = DrawToggleStates(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314268525),
              new string[] { StringDecoder.DecodeString(314268531), StringDecoder.DecodeString(314268539) },
              new bool[] { data.NunchukButtonC, data.NunchukButtonZ });
            // The stick is aligned to a fixed X, the width of a reference caption measured from
            // topLeft. It does not follow the end of the buttons.
            nunchukEnd.X = topLeft.X + (int)graphics.MeasureString(StringDecoder.DecodeString(314268483), fontLabel).Width;
            nunchukEnd = DrawStick(graphics, fontLabel, nunchukEnd, StringDecoder.DecodeString(314268499), stickSize, data.NunchukStickX, data.NunchukStickY);
            // The nunchuk's Z and Y are passed in swapped order, so its vertical axis shows the Z
            // reading and its size shows the Y reading.
            DrawAccelerometer(graphics, fontLabel, nunchukEnd, StringDecoder.DecodeString(314266705), stickSize, data.NunchukAccelX, data.NunchukAccelZ, data.NunchukAccelY);
            topLeft.Y += (int)lineHeight;
          }

          if (data.HasClassicController)
          {
            Point classicEnd = DrawToggleStates(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314268453),
              new string[] {
                StringDecoder.DecodeString(314266795),
                StringDecoder.DecodeString(314266803),
                StringDecoder.DecodeString(314268476),
                StringDecoder.DecodeString(314268420),
                StringDecoder.DecodeString(314266763),
                StringDecoder.DecodeString(314266771),
                StringDecoder.DecodeString(314266779),
                StringDecoder.DecodeString(314266732),
                StringDecoder.DecodeString(314266743),
                StringDecoder.DecodeString(314266744),
                StringDecoder.DecodeString(314266701),
                StringDecoder.DecodeString(314268428),
                StringDecoder.DecodeString(314268436),
                StringDecoder.DecodeString(314268444),
                StringDecoder.DecodeString(314268391) },
              new bool[] {
                data.ClassicControllerButtonA,
                data.ClassicControllerButtonB,
                data.ClassicControllerButtonX,
                data.ClassicControllerButtonY,
                data.ClassicControllerButtonMinus,
                data.ClassicControllerButtonPlus,
                data.ClassicControllerButtonHome,
                data.ClassicControllerDPadUp,
                data.ClassicControllerDPadDown,
                data.ClassicControllerDPadLeft,
                data.ClassicControllerDPadRight,
                data.ClassicControllerButtonL,
                data.ClassicControllerButtonR,
                data.ClassicControllerButtonZl,
                data.ClassicControllerButtonZr });
            classicEnd = DrawStick(graphics, fontLabel, classicEnd, StringDecoder.DecodeString(314268428), stickSize, data.ClassicControllerLeftStickX, data.ClassicControllerLeftStickY);
            classicEnd = DrawStick(graphics, fontLabel, classicEnd, StringDecoder.DecodeString(314268436), stickSize, data.ClassicControllerRightStickX, data.ClassicControllerRightStickY);
            classicEnd = DrawTriggerBar(graphics, fontLabel, classicEnd, StringDecoder.DecodeString(314268428), stickSize, data.ClassicControllerL);
            DrawTriggerBar(graphics, fontLabel, classicEnd, StringDecoder.DecodeString(314268436), stickSize, data.ClassicControllerR);
            topLeft.Y += (int)lineHeight;
          }

          if (data.HasBalanceBoard)
          {
            // From here the panels run left to right on one row. Each call's return value carries
            // the X forward and keeps Y at the row top.
            topLeft = DrawBalanceBoardCenter(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314268398), lineHeight * 2, data.BalanceBoardCenterOfGravityX, data.BalanceBoardCenterOfGravityY, data.BalanceBoardCalibrating);
          }
          if (data.HasWiimote)
          {
            topLeft = DrawIrPointer(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314268372), lineHeight * 2, data.WiimotePointerX, data.WiimotePointerY, data.WiimotePointerRotation, data.WiimoteIRSensor1, data.WiimoteIRSensor2, data.WiimoteIRSensor3, data.WiimoteIRSensor4);
          }
          if (data.MotionPlusActive)
          {
            topLeft = DrawMotionPlusPanel(graphics, fontLabel, topLeft, StringDecoder.DecodeString(314268378), lineHeight * 2, data.MotionPlusRotationMatrix, data.MotionPlusCalibrating);
          }
        }
      }
    }

    #endregion
}
