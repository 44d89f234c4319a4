/*
 * An Image subclass that holds a list of frame sources and a current frame index, with a
 * dispatcher timer whose ticks are handled by OnTimerTick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

sealed partial class AnimatedImage : Image
{
    private ImageSource m_source;
    private int m_frameIndex;
    private readonly DispatcherTimer m_timer;
    private List<ImageSource> m_frames = new List<ImageSource>();

    public AnimatedImage()
    {
        m_timer = ControlFactory.CreateTimer(100, false, OnTimerTick);
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
    }
}
