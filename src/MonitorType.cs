/*
 * Defines MonitorType, a three-value enum naming IOMonitor, IDMonitor and Config.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace TorvaLin
{
public enum MonitorType { IOMonitor, IDMonitor, Config };
}
