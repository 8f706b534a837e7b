namespace FontModule.ViewModels {
  /// <summary>
  /// The text typed into the tag suggestion box, which AddSuggestedTagCommand adds as a tag.
  /// </summary>
  public class SuggestProvider {
    public string SearchText { get; set; }
  }
}
