/*
 * One participant in a game, mapped from XML attributes. RoleType marks a section or a station;
 * Owner names the RoleName of the section that a station belongs to; Ip identifies its machine.
 */
using System;

namespace Selector.Entity
{
	[Serializable]
	public class Role
	{
		[System.Xml.Serialization.XmlAttribute("role_name")]
		public string RoleName { get; set; }

		[System.Xml.Serialization.XmlAttribute("role_type")]
		public string RoleType { get; set; }

		[System.Xml.Serialization.XmlAttribute("owner")]
		public string Owner { get; set; }

		[System.Xml.Serialization.XmlAttribute("ip")]
		public string Ip { get; set; }

		[System.Xml.Serialization.XmlAttribute("surname")]
		public string Surname { get; set; }

		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name { get; set; }

		[System.Xml.Serialization.XmlAttribute("patronymic")]
		public string Patronymic { get; set; }
	}
}
