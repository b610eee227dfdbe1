namespace Selbevex.Services;

/// <summary>A service whose items can be dragged into the studio as text.</summary>
public interface IDragService
{
    /// <summary>The source the text names, or null when the text is not this service's.</summary>
    object ClaimDrag(string text);

    /// <summary>What the dragged source is now, or null when it is gone.</summary>
    DraggedItem DescribeDrag(object source);
}

/// <summary>A dragged item as its service describes it.</summary>
public sealed class DraggedItem
{
    public string Name { get; set; }

    public float? Bpm { get; set; }

    /// <summary>Whether it can be dropped now.</summary>
    public bool Ready { get; set; }

    /// <summary>Why it can't be dropped yet, for the user; null when there is nothing to say.</summary>
    public string Refusal { get; set; }
}
