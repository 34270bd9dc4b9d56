using System;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace OPlanner
{
	// Writes the course data as IOF XML 2.0.3 CourseData
	public static class ExportCoursesHelper
	{
		// Positions are map millimetres from the bottom left corner of the canvas, y up
		public static XmlDocument GetCoursesXml(OPlannerData data, Size canvasSize)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "ISO-8859-1", null));

			XmlElement root = doc.CreateElement("CourseData");
			doc.AppendChild(root);

			XmlElement version = doc.CreateElement("IOFVersion");
			version.SetAttribute("version", "2.0.3");
			root.AppendChild(version);

			// the map: its scale and its top left corner
			XmlElement map = doc.CreateElement("Map");
			AddTextElement(doc, map, "Scale", GetNumberText(data.MapScale));
			// Passing minus half the canvas size maps to x 0 and y equal to the full canvas height
			// in millimetres, which is the top left corner.
			map.AppendChild(GetMapPosition(doc, -canvasSize.Width / 2, -canvasSize.Height / 2, canvasSize));
			root.AppendChild(map);

			// the starts, controls and finishes, in the order the IOF format asks for
			AddPoints(doc, root, data, typeof(OStart), "StartPoint", "StartPointCode", canvasSize);
			AddPoints(doc, root, data, typeof(OControl), "Control", "ControlCode", canvasSize);
			AddPoints(doc, root, data, typeof(OFinish), "FinishPoint", "FinishPointCode", canvasSize);

			for (int i = 0; i < data.Courses.Count; i++)
			{
				// CourseId is the course's zero-based index in data.Courses, so the ids change
				// whenever the courses are reordered.
				root.AppendChild(GetCourseElement(doc, data.Courses[i], i));
			}

			return doc;
		}

		private static XmlElement GetCourseElement(XmlDocument doc, Course course, int courseId)
		{
			XmlElement courseElement = doc.CreateElement("Course");
			AddTextElement(doc, courseElement, "CourseName", course.Name);
			AddTextElement(doc, courseElement, "CourseId", Convert.ToString(courseId));

			XmlElement variation = doc.CreateElement("CourseVariation");
			courseElement.AppendChild(variation);
			AddTextElement(doc, variation, "CourseVariationId", "0");
			// the length is in km, the IOF length in metres
			AddTextElement(doc, variation, "CourseLength", GetNumberText(Math.Round(course.GetLength() * 1000)));
			AddTextElement(doc, variation, "CourseClimb", GetNumberText(Math.Round(course.Climb)));

			OStart start = course.GetStart();
			if (start != null)
				AddTextElement(doc, variation, "StartPointCode", start.ObjectCode);

			// the controls in order, each with the leg that ends at it
			int controlNum = 0;
			for (int i = 0; i < course.OrderedObjects.Count; i++)
			{
				OCourseControl control = course.OrderedObjects[i] as OCourseControl;
				if (control == null)
					continue;

				// Only OCourseControl entries are counted, so Sequence runs 1 to n without gaps,
				// and the same 1-based number is passed to GetLegLength.
				controlNum++;
				XmlElement courseControl = doc.CreateElement("CourseControl");
				AddTextElement(doc, courseControl, "Sequence", Convert.ToString(controlNum));
				AddTextElement(doc, courseControl, "ControlCode", control.TargetObject.ObjectCode);
				AddTextElement(doc, courseControl, "LegLength", GetNumberText(Math.Round(course.GetLegLength(controlNum))));
				variation.AppendChild(courseControl);
			}

			OFinish finish = course.GetFinish();
			if (finish != null)
				AddTextElement(doc, variation, "FinishPointCode", finish.ObjectCode);
			// Unlike the course and leg lengths, this value is written without rounding.
			AddTextElement(doc, variation, "DistanceToFinish", GetNumberText(course.GetDistanceToFinish()));

			return courseElement;
		}

		// An element for each object of the type in the data, with its code and position
		private static void AddPoints(XmlDocument doc, XmlElement root, OPlannerData data, Type type, string tag, string codeTag, Size canvasSize)
		{
			for (int i = 0; i < data.OObjects.Count; i++)
			{
				// IsInstanceOfType also matches subclasses of the given type.
				if (!type.IsInstanceOfType(data.OObjects[i]))
					continue;

				// This cast throws if an object of the matched type does not implement IMapObject.
				IMapObject mapObject = (IMapObject)data.OObjects[i];
				XmlElement point = doc.CreateElement(tag);
				AddTextElement(doc, point, codeTag, data.OObjects[i].ObjectCode);
				point.AppendChild(GetMapPosition(doc, mapObject.X, mapObject.Y, canvasSize));
				root.AppendChild(point);
			}
		}

		// x and y are canvas pixels from the centre of the canvas, y down
		private static XmlElement GetMapPosition(XmlDocument doc, double x, double y, Size canvasSize)
		{
			XmlElement position = doc.CreateElement("MapPosition");
			// Adding half the width moves the origin to the left edge, and half the height minus y
			// flips the axis. On a canvas 600 high, y = 100 becomes 200 px above the bottom.
			position.SetAttribute("x", GetNumberText(Math.Round(OPlannerHelper.PixelsToMillimetres(x + canvasSize.Width / 2), 2)));
			position.SetAttribute("y", GetNumberText(Math.Round(OPlannerHelper.PixelsToMillimetres(canvasSize.Height / 2 - y), 2)));
			return position;
		}

		private static void AddTextElement(XmlDocument doc, XmlElement parent, string name, string text)
		{
			XmlElement element = doc.CreateElement(name);
			element.InnerText = text;
			parent.AppendChild(element);
		}

		// IOF numbers have a decimal point whatever the language of the computer
		private static string GetNumberText(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
