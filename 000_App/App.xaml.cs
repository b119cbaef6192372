using System.Windows;

namespace App
{
    public partial class ToolApp : Application
    {
    }
}
