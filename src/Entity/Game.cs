/*
 * Holds one session as read from XML: the server, the local ip, the polygon, lesson and type
 * attributes, and a Roles element that lists each Role.
 */
using System;

namespace Selector.Entity
{
	[Serializable]
	public class Game
	{
		[System.Xml.Serialization.XmlAttribute("server")]
		public string Server { get; set; }

		[System.Xml.Serialization.XmlAttribute("ip")]
		public string Ip { get; set; }

		[System.Xml.Serialization.XmlAttribute("polygon")]
		public string Polygon { get; set; }

		[System.Xml.Serialization.XmlAttribute("lesson")]
		public string Lesson { get; set; }

		[System.Xml.Serialization.XmlAttribute("type")]
		public string Type { get; set; }

		[System.Xml.Serialization.XmlArray("Roles")]
		public Role[] Roles { get; set; }
	}
}
