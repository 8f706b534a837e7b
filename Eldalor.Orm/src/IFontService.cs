/*
 * Describes a font store: a bindable Fonts collection, an async load that can skip system fonts, a
 * lookup by set id, and batch add, update and remove.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Eldalor.Orm.DatabaseConfigurations;

namespace Eldalor.Orm
{
    public interface IFontService
    {
        ObservableCollection<FaFont> Fonts { get; set; }
        Task<ObservableCollection<FaFont>> GetFontsAsync(bool excludeSystemFonts);
        List<FaFont> GetFontsForSet(long setId);
        void AddFonts(List<FaFont> fonts);
        void UpdateFonts(List<FaFont> inFonts);
        void RemoveFonts(List<FaFont> inFonts);
    }
}
