using System.Xml.Serialization;
using System.Windows;

using Common.com;

namespace Cloud.ViewModes
{
}
