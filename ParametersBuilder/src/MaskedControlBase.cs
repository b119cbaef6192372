/*
 * Extends ControlBase with a settable Mask string and adds no other behavior.
 */
using System.Windows.Controls;
using ParametersBuilder;
using LocalResources;

using Gnss;
namespace ParametersBuilder
{
    public class MaskedControlBase : ControlBase
    {
        public string Mask { get; set; }
        
        
    }
    
    }
