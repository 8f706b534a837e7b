/*
 * Contract for a shell that initializes its components and toggles the visibility of three areas.
 */
namespace Eldalor.Core
{
    public interface IShell
    {
        void InitializeComponent();
        void TogglePropertiesVisibility();
        void ToggleSetsVisibility();
        void TogglePlayerVisibility();
    }
}
