using System.Windows;
using System.Windows.Controls;
using Gnss;
using Utilities;


namespace ParametersBuilder
{
}
