namespace Views {

    /// <summary>
    /// Handles a control's Rendered event (PositionedCanvas raises it after the base rendering).
    /// </summary>
    internal delegate void RenderHandler(object sender, RenderEventArgs e);
}
