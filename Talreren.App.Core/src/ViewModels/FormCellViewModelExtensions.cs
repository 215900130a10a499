/*
 * Builds the save request for a form cell from its view model. Multiple-choice values are split on
 * '|' into trimmed entries. Single values are trimmed, and numeric cells that parse are written in
 * invariant culture.
 */
using System.Linq;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.ViewModels
{
    public static class FormCellViewModelExtensions
    {
        public static SaveFormCellContentRequest ToItemData(this FormCellViewModel @this)
        {
            return new SaveFormCellContentRequest
            {
                Id = @this.item.Id,
                Type = @this.item.Type.ToUpper(),
                Hidden = @this.item.Hidden,
                Choices = @this.IsMultipleChoice
                    ? (@this.value?.Trim('|', ' ').Split('|').Select(v => v.Trim()).ToArray() ?? new string[] { })
                        : (new[] {  
                            (@this.IsNumber && decimal.TryParse(@this.value?.Trim(), out var n)
                                ? n.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                    : @this.value?.Trim()) }.Where(x => x != null).ToArray())
            };
        }
    }
}
