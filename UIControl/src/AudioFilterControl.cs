/*
 * A WPF control that plots a set of audio filters on a logarithmic 20 Hz to 20 kHz axis, as
 * magnitude on a ±12 dB scale or as phase on a ±180° scale, and lets the user drag handles to edit
 * the selected filter's frequency, boost and Q. The bound ItemsSource is mirrored into
 * _itemsSource, and each mirrored filter gets a PointRenderer at the same index in
 * PART_SINGLEFILTER, while child 0 of PART_MAIN draws the summed curve. Collection edits, filter
 * edits, selection, mode, colour and size changes call PlotData, which recomputes each filter's
 * ModuleList or FaseList from CalculateFilterFdt and turns the samples into pixels with map. Mouse
 * moves are queued on the dispatcher: the first move with the button held hit-tests the PART_DRAG
 * handles to set dragSide, later moves write mapped values into the filter, and a move without the
 * button ends the drag. Drawing waits for OnApplyTemplate, which looks up the template parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Numerics;
using UIControl.Services;
using UIControl.Interfaces;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Path = System.IO.Path;
using FilterEvents = UIControl.Services.FilterEvents;
using System.Windows.Media;
using System.Windows.Shapes;
using Colors = System.Windows.Media.Colors;
using Line = System.Windows.Shapes.Line;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
namespace UIControl
{
    public class AudioFilterControl : Control
    {
        private static object locker = new object();
        /// <summary>
        /// Mirrors ItemsSource in the same order, and index i here is also the index of that
        /// filter's PointRenderer in PART_SINGLEFILTER. Each filter in it has
        /// AudioFilter_FilterChanged subscribed. It starts as an empty list, not null, so loops and
        /// counts work before any source is bound.
        /// </summary>
        private List<IFilter> _itemsSource = new List<IFilter>();
        /// <summary>
        /// Taken from the static count in the constructor, so instances get distinct numbers in
        /// creation order.
        /// </summary>
        int id;
        /// <summary>
        /// PART_MAIN. Its child 0 is the renderer for the summed curve, and OnMouseMove reads mouse
        /// positions relative to it.
        /// </summary>
        Grid _grdFilter;
        /// <summary>
        /// PART_AXIS. DrawAxis clears it and refills it with grid lines each time it runs.
        /// </summary>
        Grid _grdaxis;
        Grid _grdroot;
        /// <summary>
        /// PART_SINGLEFILTER. It holds one PointRenderer per mirrored filter, kept in the same
        /// order as _itemsSource.
        /// </summary>
        Grid _grdSigleFilter;
        FrameworkElement _partEvent;
        /// <summary>
        /// PART_DRAG moves as one unit with the frequency and boost handles. PART_DRAG_Q is
        /// positioned separately from the Q point.
        /// </summary>
        FrameworkElement _partDragContainer;
        FrameworkElement _partDragLeft;
        FrameworkElement _partDragRight;
        FrameworkElement _partDragUp;
        FrameworkElement _partDragDown;
        FrameworkElement _partDragAll;
        FrameworkElement _partDragQ;
        /// <summary>
        /// Guards the handlers that need template parts. It is set at the end of OnApplyTemplate.
        /// </summary>
        private bool isTemplateApplied = false;
        /// <summary>
        /// Shared by all instances, and incremented once per constructor call.
        /// </summary>
        private static int count = 0;
        /// <summary>
        /// Pixel offset equivalent to the selected filter's Q at the start of a drag. It makes a Q
        /// drag with no horizontal movement give back the starting Q; see the Q case in
        /// OnMouseMove.
        /// </summary>
        private double qOffset;
        /// <summary>
        /// Bubbling routed event raised when SelectedFilter changes, carrying the old and the new
        /// filter, so handlers can attach on any ancestor.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<IFilter> FilterChanged
        {
            add { AddHandler(FilterChangedEvent, value); }
            remove { RemoveHandler(FilterChangedEvent, value); }
        }

        /// <summary>
        /// Read once in OnApplyTemplate to set PART_DRAG's visibility. It has no change callback,
        /// so this class does not read later values; MoveDragPart sets visibility on its own.
        /// </summary>
        public static readonly DependencyProperty DragPartVisibilityProperty =
            DependencyProperty.Register("DragPartVisibility", typeof(Visibility), typeof(AudioFilterControl),
                new PropertyMetadata(Visibility.Visible));

        public Visibility DragPartVisibility
        {
            get
            {
                return (Visibility)GetValue(DragPartVisibilityProperty);
            }
            set
            {
                SetValue(DragPartVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Module draws magnitude in dB from ModuleList, and Fase draws phase in degrees from
        /// FaseList.
        /// </summary>
        public enum DrawMode
        {
            Module,
            Fase
        }

        /// <summary>
        /// Defaults to Module. A change marks every filter as changed and redraws once the template
        /// is applied.
        /// </summary>
        public static readonly DependencyProperty DrawingModeProperty =
            DependencyProperty.Register("DrawingMode", typeof(DrawMode), typeof(AudioFilterControl),
                new PropertyMetadata(DrawMode.Module, OnDrawingModePropertyChanged));

        public DrawMode DrawingMode
        {
            get
            {
                return (DrawMode)GetValue(DrawingModeProperty);
            }
            set
            {
                SetValue(DrawingModeProperty, value);
            }
        }

        /// <summary>
        /// The change callback moves the CollectionChanged subscription to the new collection and
        /// rebuilds the mirror and the renderers.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<IFilter>), typeof(AudioFilterControl),
                new PropertyMetadata(OnItemsSourcePropertyChanged));

        public ObservableCollection<IFilter> ItemsSource
        {
            get
            {
                return (ObservableCollection<IFilter>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Binds two-way by default, so a click that selects a filter pushes the value back to the
        /// bound source. A change raises FilterChanged and redraws.
        /// </summary>
        public static readonly DependencyProperty SelectedFilterProperty =
        DependencyProperty.Register("SelectedFilter", typeof(IFilter), typeof(AudioFilterControl),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnFilterChanged)));

        /// <summary>
        /// Stroke for every grid line DrawAxis creates. A change rebuilds the axis once the
        /// template is applied.
        /// </summary>
        public static readonly DependencyProperty AxisColorProperty =
            DependencyProperty.Register("AxisColor", typeof(SolidColorBrush), typeof(AudioFilterControl),
               new PropertyMetadata(new SolidColorBrush(Colors.LightGray), OnAxisColorPropertyChanged));

        public static readonly DependencyProperty ConvolutionColorProperty =
            DependencyProperty.Register("ConvolutionColor", typeof(SolidColorBrush), typeof(AudioFilterControl),
               new PropertyMetadata(new SolidColorBrush(Colors.LightGray), OnConvolutionColorPropertyChanged));

        /// <summary>
        /// Stroke of the summed curve in both drawing modes. A change triggers a full redraw.
        /// </summary>
        public static readonly DependencyProperty ConvolutionBorderColorProperty =
            DependencyProperty.Register("ConvolutionBorderColor", typeof(SolidColorBrush), typeof(AudioFilterControl),
               new PropertyMetadata(new SolidColorBrush(Colors.LightBlue), OnConvolutionBorderColorPropertyChanged));

        public SolidColorBrush AxisColor
        {
            get
            {
                return (SolidColorBrush)GetValue(AxisColorProperty);
            }
            set
            {
                SetValue(AxisColorProperty, value);
            }
        }

        public SolidColorBrush ConvolutionColor
        {
            get
            {
                return (SolidColorBrush)GetValue(ConvolutionColorProperty);
            }
            set
            {
                SetValue(ConvolutionColorProperty, value);
            }
        }

        public SolidColorBrush ConvolutionBorderColor
        {
            get
            {
                return (SolidColorBrush)GetValue(ConvolutionBorderColorProperty);
            }
            set
            {
                SetValue(ConvolutionBorderColorProperty, value);
            }
        }

        /// <summary>
        /// Matched against the mirror with Equals in OnMouseMove and CheckAccessPlotData. A value
        /// that is not in ItemsSource gets no handles and no highlight.
        /// </summary>
        public IFilter SelectedFilter
        {
            get
            {
                return (IFilter)GetValue(SelectedFilterProperty);
            }
            set
            {
                SetValue(SelectedFilterProperty, value);
            }
        }

        /// <summary>
        /// Overrides the default style key, so WPF looks up the style keyed by this type, and that
        /// style supplies the template with the PART_ elements.
        /// </summary>
        static AudioFilterControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AudioFilterControl), new FrameworkPropertyMetadata(typeof(AudioFilterControl)));
        }

        /// <summary>
        /// The handle the current drag started on. None means no drag is in progress;
        /// HitTestCommand sets the other values from the handle under the pointer.
        /// </summary>
        private enum DragSide
        {
            None,
            Up,
            Down,
            Left,
            Right,
            All,
            Q,
            AllbutQnone
        }
        private DragSide dragSide = DragSide.None;
        /// <summary>
        /// These constants set the plotted dB range, the clamp for the summed curve and the axis
        /// lines.
        /// </summary>
        const int MAX_BOOST = 12;
        const int MIN_BOOST = -12;

        /// <summary>
        /// The horizontal axis spans three decades on a log10 scale. MIN_FREQ's value of 20 is also
        /// the factor in the 20·log10 decibel conversions and in DrawAxis's position formula.
        /// </summary>
        const double MAX_FREQ = 20000;
        const double MIN_FREQ = 20;
         
        /// <summary>
        /// True until the first mouse move with the button pressed, which hit-tests the handles and
        /// records startPoint and qOffset. A move without the button sets it back to true.
        /// </summary>
        bool isFirstHitTest = true;

        /// <summary>
        /// Left-button release selects a filter by clicking its curve. Drags are handled in
        /// OnMouseMove.
        /// </summary>
        public AudioFilterControl()
        {
            id = count++;
            MouseLeftButtonUp += new MouseButtonEventHandler(MouseLeftButtonUpHandler);
            
        }

        /// <summary>
        /// Pointer position relative to PART_MAIN when the drag started. The Q drag measures
        /// horizontal movement from it.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Registered with Bubble routing and RoutedPropertyChangedEventHandler&lt;IFilter&gt;,
        /// which matches the args that OnFilterChanged builds.
        /// </summary>
        private static readonly RoutedEvent FilterChangedEvent =
            EventManager.RegisterRoutedEvent("FilterChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<IFilter>), typeof(AudioFilterControl));

        /// <summary>
        /// Turns the dependency-property change into routed-event args holding the old and the new
        /// filter. Senders that are not this control are ignored.
        /// </summary>
        private static void OnFilterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AudioFilterControl control = obj as AudioFilterControl;
            if (control != null)
            {
                IFilter newValue = (IFilter)args.NewValue;
                RoutedPropertyChangedEventArgs<IFilter> e = new RoutedPropertyChangedEventArgs<IFilter>
                    ((IFilter)args.OldValue, newValue, AudioFilterControl.FilterChangedEvent);
                control.OnFilterChanged(e);
            }
        }

        /// <summary>
        /// Raises the routed event, then redraws every curve so the highlight and the handles
        /// follow the new selection. An override that does not call base loses both.
        /// </summary>
        protected virtual void OnFilterChanged(RoutedPropertyChangedEventArgs<IFilter> e)
        {
            RaiseEvent(e);
            PlotData(true);
        }

        private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            AudioFilterControl control = sender as AudioFilterControl;
            // Only acts when no handle drag is recorded. dragSide is reset only by a later move
            // without the button, so the release that ends a drag does not change the selection.
            if (dragSide == DragSide.None && control.ItemsSource != null)
            {
                foreach (IFilter filter in control.ItemsSource)
                {
                    // The renderer at the filter's index is the one drawn for it, so hit-testing
                    // it at the click point tests that filter's curve.
                    PointRenderer p = _grdSigleFilter.Children[control.ItemsSource.IndexOf(filter)] as PointRenderer;

                    Point point = e.GetPosition(sender as UIElement);

                    // VisualTreeHelper.HitTest returns null when the point misses the renderer's
                    // visual.
                    HitTestResult result = VisualTreeHelper.HitTest(p, point);
                    if (result != null)
                    {
                        // Each filter whose curve is hit is assigned in turn, so where curves
                        // overlap the last hit filter in the collection ends up selected.
                        control.SelectedFilter = control.ItemsSource[control.ItemsSource.IndexOf(filter)];
                    }
                }
            }
        }

        // DrawingMode changed handler.
        private static void OnDrawingModePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AudioFilterControl audioFilterControler = sender as AudioFilterControl;
            if (audioFilterControler == null)
            {
                return;
            }
            audioFilterControler.OnDrawingModeChanged((DrawMode)e.OldValue, (DrawMode)e.NewValue);
        }

        private void OnDrawingModeChanged(DrawMode oldValue, DrawMode newValue)
        {
            // Before the template exists there is nothing to draw. OnApplyTemplate draws in
            // whatever mode is current.
            if (!isTemplateApplied)
            {
                return;
            }

            foreach (IFilter filter in _itemsSource)
            {
                // IsChanged is set on each mirrored filter before the single redraw.
                filter.IsChanged = true;
            }

            PlotData(true);
        }

        // ItemsSource changed handler.
        private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AudioFilterControl audioFilterControler = sender as AudioFilterControl;
            if (audioFilterControler == null)
            {
                return;
            }
            audioFilterControler.OnItemsSourceChanged((IEnumerable<IFilter>)e.OldValue, (IEnumerable<IFilter>)e.NewValue);
        }

        /// <summary>
        /// Moves the collection-change subscription from the old collection to the new one, then
        /// rebuilds the internal mirror list and renderers from scratch and redraws.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable<IFilter> oldValue, IEnumerable<IFilter> newValue)
        {
            // Detaching from the old collection first means a collection that is no longer bound
            // stops triggering rebuilds and redraws here.
            if (oldValue is INotifyCollectionChanged observableList)
            {
                observableList.CollectionChanged -= this.newValueINotifyCollectionChanged_CollectionChanged;
            }

            if (newValue is INotifyCollectionChanged incc)
            {
                incc.CollectionChanged += this.newValueINotifyCollectionChanged_CollectionChanged;
            }

            // Unhooks every old filter's FilterChanged and clears the renderers, so the rebuild
            // starts from an empty, aligned state.
            if (_itemsSource.Count > 0)
            {
                OnRemoveAction();
            }
            // A null source leaves the mirror empty. Otherwise filters are added in source order,
            // each with a renderer at the matching index.
            if (ItemsSource != null)
            {
                foreach (IFilter filter in newValue)
                {
                    OnAddAction(filter);
                }
            }
            PlotData(true);
        }

        /// <summary>
        /// Only the first item of Add and Remove events is handled. Move and Replace rebuild the
        /// mirror from the source. Every change is redrawn.
        /// </summary>
        private void newValueINotifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_itemsSource == null)
            {
                _itemsSource = new List<IFilter>();
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The new filter is appended to the mirror, and OnAddAction appends its
                        // renderer too, keeping both lists the same length.
                        OnAddAction((IFilter)e.NewItems[0]);
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        OnResetAction();
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        // OnRemoveAction(IFilter) finds the item by IndexOf in the mirror and
                        // removes the renderer at that same position.
                        OnRemoveAction((IFilter)e.OldItems[0]);
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    {
                        // Clearing and re-adding every filter from ItemsSource puts the mirror and
                        // the renderers back in the source's current order.
                        OnRemoveAction();
                        foreach (IFilter filter in ItemsSource)
                        {
                            OnAddAction(filter);
                        }
                        break;
                    }
            }
            // Every handled change, and any other action value, ends in a full redraw.
            PlotData(true);
        }

        /// <summary>
        /// Appends in three linked places: the mirror list, the filter's change event and a new
        /// renderer. Before the template is applied there is no PART_SINGLEFILTER, and
        /// OnApplyTemplate later creates one renderer per mirrored filter.
        /// </summary>
        private void OnAddAction(IFilter filter)
        {
            _itemsSource.Add(filter);
            filter.FilterChanged += new FilterEvents.FilterChangedEventHandler(AudioFilter_FilterChanged);
            if (_grdSigleFilter != null)
            {
                _grdSigleFilter.Children.Add(new PointRenderer());
            }
        }

        private void OnRemoveAction(IFilter filter)
        {
            // The index is read before Remove because the filter can no longer be found
            // afterwards. The renderer at that index is the filter's own.
            int index = _itemsSource.IndexOf(filter);
            _itemsSource.Remove(filter);
            // Removing with a new delegate works because delegates for the same method and target
            // compare equal.
            filter.FilterChanged -= new FilterEvents.FilterChangedEventHandler(AudioFilter_FilterChanged);
            _grdSigleFilter?.Children.RemoveAt(index);
        }

        /// <summary>
        /// Unhooks every mirrored filter, then clears the mirror and the renderers together so the
        /// index alignment holds.
        /// </summary>
        private void OnRemoveAction()
        {
            foreach (IFilter filter in _itemsSource)
            {
                filter.FilterChanged -= new FilterEvents.FilterChangedEventHandler(AudioFilter_FilterChanged);
            }
            _itemsSource.Clear();
            _grdSigleFilter?.Children.Clear();
        }

        /// <summary>
        /// Reset clears the mirror list and the renderers in PART_SINGLEFILTER together.
        /// </summary>
        private void OnResetAction()
        {
            OnRemoveAction();
        }

        private static void OnAxisColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AudioFilterControl control = sender as AudioFilterControl;
            if (control == null)
            {
                return;
            }
            control.OnAxisColorChanged();
        }

        // AxisColor changed handler.
        private void OnAxisColorChanged()
        {
            // Axis lines depend on PART_AXIS, which is only found in OnApplyTemplate.
            if (!isTemplateApplied)
            {
                return;
            }
            DrawAxis();
        }

        private static void OnConvolutionColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AudioFilterControl control = sender as AudioFilterControl;
            if (control == null)
            {
                return;
            }
            control.OnAxisColorChanged();
        }

        private static void OnConvolutionBorderColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AudioFilterControl control = sender as AudioFilterControl;
            if (control == null)
            {
                return;
            }
            // Redraws without checking the template flag. PlotData itself returns while PART_MAIN
            // is missing.
            control.PlotData(true);
        }
                
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null for a part the template lacks, and the as cast keeps it null.
            // Later uses of PART_AXIS, PART_SINGLEFILTER and the drag parts depend on these
            // lookups.
            _grdroot = this.Template.FindName("PART_ROOT", this) as Grid;
            _grdaxis = this.Template.FindName("PART_AXIS", this) as Grid;
            _grdSigleFilter = this.Template.FindName("PART_SINGLEFILTER", this) as Grid;
            _grdFilter = this.Template.FindName("PART_MAIN", this) as Grid;

            _partEvent = this.Template.FindName("PART_EVENT", this) as FrameworkElement;

            _partDragContainer = this.Template.FindName("PART_DRAG", this) as FrameworkElement;

            _partDragLeft = this.Template.FindName("PART_DRAG_LEFT", this) as FrameworkElement;
            _partDragRight = this.Template.FindName("PART_DRAG_RIGHT", this) as FrameworkElement;
            _partDragUp = this.Template.FindName("PART_DRAG_UP", this) as FrameworkElement;
            _partDragDown = this.Template.FindName("PART_DRAG_DOWN", this) as FrameworkElement;
            _partDragAll = this.Template.FindName("PART_DRAG_ALL", this) as FrameworkElement;
            _partDragQ = this.Template.FindName("PART_DRAG_Q", this) as FrameworkElement;

            if (_grdFilter != null)
            {
                // The summed-curve renderer becomes child 0 of PART_MAIN, which is the index
                // CheckAccessPlotData reads.
                _grdFilter.Children.Add(new PointRenderer());
            }

            if (_grdaxis != null)
            {
                // The axis is drawn on Loaded, when ActualWidth and ActualHeight have values. No
                // handler is attached when PART_AXIS is absent.
                Loaded += new RoutedEventHandler(AudioFilterControl_Loaded);
            }

            if (_grdSigleFilter != null)
            {
                // Filters added before the template had no renderer. One renderer per mirrored
                // filter is created here, only when the grid is still empty, to restore the index
                // match.
                if (_itemsSource.Count > 0)
                {
                    if (_grdSigleFilter.Children.Count == 0)
                    {
                        for (int i=0;i< _itemsSource.Count;i++)
                        {
                            _grdSigleFilter.Children.Add(new PointRenderer());
                        }
                    }
                }
            }
            // PART_DRAG is used without a null check, so a template without it throws here.
            _partDragContainer.Visibility = DragPartVisibility;
            // Set before the redraw so the flag-guarded handlers draw from now on.
            isTemplateApplied = true;

            PlotData(true);
        }

        private void AudioFilterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control is laid out, so the grid uses real sizes.
            DrawAxis();
        }

        private void AudioFilter_FilterChanged(object sender, FilterEvents.FilterChangedEventArgs e)
        {
            // A property change on any mirrored filter redraws every curve. A null sender is
            // ignored.
            if (sender == null)
            {
                return;
            }
            PlotData(true);
        }

        // Render size changed handler.
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // All coordinates are mapped from ActualWidth and ActualHeight, so a new size needs
            // the axis and the curves rebuilt. With no filters, nothing is redrawn.
            base.OnRenderSizeChanged(sizeInfo);
            if ((_itemsSource != null) && (_itemsSource.Count() > 0))
            {
                DrawAxis();

                PlotData(true);
            }
        }
     
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The work is queued at Render priority and runs after this handler returns. e.Handled
            // is set at once, and positions and button state are read from e when the queued
            // action runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                IFilter selectedFilter = null;
                // The selected filter is looked up in the mirror with Equals. If it is not there,
                // the move does nothing.
                foreach (IFilter filter in _itemsSource)
                {
                    if (filter.Equals(SelectedFilter))
                    {
                        selectedFilter = filter;
                    }
                }
                if (selectedFilter != null)
                {
                    // The position is taken relative to PART_MAIN and clamped to the control's
                    // size, which keeps the mapped frequency in 20 Hz to 20 kHz and the boost in
                    // ±12 dB.
                    Point point = e.GetPosition(_grdFilter);
                    if (point.X > this.ActualWidth)
                    {
                        point.X = this.ActualWidth;
                    }
                    else if (point.X < 0)
                    {
                        point.X = 0;
                    }
                    if (point.Y > this.ActualHeight)
                    {
                        point.Y = this.ActualHeight;
                    }
                    if (point.Y < 0)
                    {
                        point.Y = 0;
                    }
                    // Maps x linearly onto log10(frequency) and raises 10 to it, then truncates to
                    // int. x = 0 gives 20 Hz, x = ActualWidth gives 20000 Hz, and x =
                    // ActualWidth/2 gives 10^2.80, so 631.
                    int pointX = (int)Math.Pow(10, map(ActualWidth, 0, Math.Log10(MAX_FREQ), Math.Log10(MIN_FREQ), point.X));

                    // The top edge maps to +12 dB and the bottom edge to -12. With ActualHeight
                    // 240, y = 60 gives (240-60)·24/240 - 12 = 6 dB.
                    double pointfiltro = map(0, ActualHeight, MAX_BOOST, MIN_BOOST, point.Y);

                    if (pointfiltro > MAX_BOOST)
                    {
                        pointfiltro = MAX_BOOST;
                    }

                    // Places the Q handle 6 dB nearer the centre line than the boost point. For +6
                    // dB the handle sits at the 0 dB line, height/2, while the point sits at
                    // height/4. For -6 dB the handle also lands on the centre line.
                    Point ptbottom = pointfiltro < 0 ? new Point(point.X, map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -pointfiltro - 6)) : new Point(point.X, map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -pointfiltro + 6));
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // Capturing the mouse keeps move events coming when the pointer leaves the
                        // control during a drag.
                        Mouse.Capture(this);
                        if (isFirstHitTest)
                        {
                            // The handle under the pointer is hit-tested only on the first pressed
                            // move. dragSide then stays fixed for the rest of the drag, even if
                            // the pointer slides off the handle.
                            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(HitTestCallback), new PointHitTestParameters(point));
                            startPoint = e.GetPosition(_grdFilter);
                            // Converts Q to pixels, with 0.1 to 10 mapped onto 0 to 140. Q = 1
                            // gives 0.9·140/9.9 ≈ 12.7 px.
                            qOffset = map(10, 0.1, 140, 0, selectedFilter.Q);
                        }

                        switch (dragSide)
                        {
                            case DragSide.Up:
                                // Boost is written only for types other than the Butterworth low-
                                // and high-pass ones; those types are drawn with their handle on
                                // the 0 dB line.
                                if (selectedFilter.EQFilterType != FilterType.LP_BW24 && selectedFilter.EQFilterType != FilterType.LP_BW12)
                                {
                                    if (selectedFilter.EQFilterType != FilterType.HP_BW24 && selectedFilter.EQFilterType != FilterType.HP_BW12)
                                    {
                                        selectedFilter.Boost = pointfiltro;
                                    }
                                }
                                break;
                            case DragSide.Down:
                                if (selectedFilter.EQFilterType != FilterType.LP_BW24 && selectedFilter.EQFilterType != FilterType.LP_BW12)
                                {
                                    if (selectedFilter.EQFilterType != FilterType.HP_BW24 && selectedFilter.EQFilterType != FilterType.HP_BW12)
                                    {
                                        selectedFilter.Boost = pointfiltro;
                                    }
                                }
                                break;
                            case DragSide.Left:
                                // Left and Right handles only change the frequency, whatever the
                                // filter type.
                                selectedFilter.Frequency = pointX;
                                break;
                            case DragSide.Right:
                                selectedFilter.Frequency = pointX;


                                break;
                            case DragSide.All:
                                // The centre handle moves the frequency for every type and the
                                // boost only for the non-pass types.
                                selectedFilter.Frequency = pointX;
                                if (selectedFilter.EQFilterType != FilterType.LP_BW24 && selectedFilter.EQFilterType != FilterType.LP_BW12)
                                {
                                    if (selectedFilter.EQFilterType != FilterType.HP_BW24 && selectedFilter.EQFilterType != FilterType.HP_BW12)
                                    {
                                        selectedFilter.Boost = pointfiltro;
                                    }
                                }
                                break;
                            case DragSide.Q:
                                if (selectedFilter.EQFilterType != FilterType.LP_BW24 && selectedFilter.EQFilterType != FilterType.LP_BW12)
                                {
                                    if (selectedFilter.EQFilterType != FilterType.HP_BW24 && selectedFilter.EQFilterType != FilterType.HP_BW12)
                                    {
                                        // dx = (pointer x - start x) + qOffset, and q = dx·9.9/140
                                        // + 0.1. With no movement dx equals qOffset and q returns
                                        // to the starting Q; each extra 140 px adds 9.9. The
                                        // result is clamped to 0.3 to 10.
                                        double q = map(140, 0, 10, 0.1, point.X - (startPoint.X - qOffset));
                                        selectedFilter.Q = q > 10 ? 10 : q < 0.3 ? 0.3 : q;
                                    }
                                }
                                break;
                        }
                        // Later pressed moves skip the hit test and reuse dragSide, startPoint and
                        // qOffset.
                        isFirstHitTest = false;

                    }
                    else
                    {
                        isFirstHitTest = true;
                        // A move without the button pressed ends any drag. The next pressed move
                        // hit-tests again.
                        dragSide = DragSide.None;
                        if (selectedFilter.IsFilterEnable == true)
                        {
                            // With DragSide.None, MoveDragPart matches no position case, so it
                            // only updates handle visibility and leaves positions as they are.
                            MoveDragPart(point, ptbottom, dragSide, true,
                            selectedFilter.EQFilterType);
                        }
                        Mouse.Capture(null);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
            e.Handled = true;
        }

        private HitTestResultBehavior HitTestCallback(HitTestResult result)
        {
            // Passes the visual under the test point on to HitTestCommand.
            return HitTestCommand(result.VisualHit);
        }

        /// <summary>
        /// Maps the hit visual to a DragSide by reference. Stop ends the hit test at the first
        /// handle found; Continue lets it check visuals further down the stack.
        /// </summary>
        private HitTestResultBehavior HitTestCommand(DependencyObject element)
        {
            if (element.Equals(_partDragAll))
            {
                dragSide = DragSide.All;
                return HitTestResultBehavior.Stop;
            }
            if (element.Equals(_partDragLeft))
            {
                dragSide = DragSide.Left;
                return HitTestResultBehavior.Stop;
            }

            if (element.Equals(_partDragRight))
            {
                dragSide = DragSide.Right;
                return HitTestResultBehavior.Stop;
            }

            if (element.Equals(_partDragUp))
            {
                dragSide = DragSide.Up;
                return HitTestResultBehavior.Stop;
            }
            if (element.Equals(_partDragDown))
            {
                dragSide = DragSide.Down;
                return HitTestResultBehavior.Stop;
            }
            if (element.Equals(_partDragQ))
            {
                dragSide = DragSide.Q;
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue;
        }
        private void CheckAccessPlotData(bool redrawAll)
        {

            // Child 0 is the summed-curve renderer added in OnApplyTemplate. Its curve is
            // recomputed on every call, whatever redrawAll is.
            PointRenderer prBase = _grdFilter.Children[0] as PointRenderer;
            if (prBase != null)
            {
                if (DrawingMode == DrawMode.Fase)
                {
                    // Phase curves use a thinner stroke, 1.5 instead of 3, and neither summed
                    // curve has a fill.
                    prBase.Draw(CalculateFiltersFasePoint(1024), null, ConvolutionBorderColor, 1.5f, 1f, false);
                }
                else
                {
                    prBase.Draw(CalculateFiltersPoint(1024), null, ConvolutionBorderColor, 3f, 1f, false);
                }
                foreach (IFilter filter in _itemsSource)
                {

                    // When redrawAll is false only the selected filter is recomputed and drawn.
                    // The other filters' renderers are faded in the else branch.
                    if (filter.Equals(SelectedFilter) || (redrawAll == true))
                    {

                        // Relies on renderer i belonging to filter i, the alignment kept by
                        // OnAddAction and the OnRemoveAction overloads.
                        PointRenderer pr = _grdSigleFilter.Children[_itemsSource.IndexOf(filter)] as PointRenderer;

                        SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1"));

                        if (filter.Equals(SelectedFilter))
                        {
                            // The selected filter's fill and stroke get opacity 0.4 and the others
                            // 0.2, so the selection stands out.
                            brush.Opacity = 0.4;
                        }
                        else
                        {
                            brush.Opacity = 0.2;
                        }
                        if (DrawingMode == DrawMode.Fase)
                        {
                            // In phase mode each filter is drawn as an opaque line with no fill.
                            pr.Draw(CalculateFiltersFasePoint(1024, filter), null, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1")), 1f, 1f, false);
                        }
                        else
                        {
                            pr.Draw(CalculateFiltersPoint(1024, filter), brush, brush, 1f, 1f, false);
                        }
                        // ZIndex 10 places redrawn curves above the faded ones, which get ZIndex
                        // 1.
                        pr.SetValue(Canvas.ZIndexProperty, 10);
                        if (filter.Frequency == 0)
                        {
                            // A frequency of 0 would make log10 negative infinity below, so it is
                            // raised to 20 Hz on the filter itself.
                            filter.Frequency = (int)MIN_FREQ;
                        }
                        // Inverse of the frequency mapping in OnMouseMove. 631 Hz gives
                        // (2.80-1.30)/3 ≈ 0.5, so it lands at ActualWidth/2.
                        double filterX = map(Math.Log10(MAX_FREQ), Math.Log10(MIN_FREQ), ActualWidth, 0, Math.Log10(filter.Frequency));
                        // Boost 6 with ActualHeight 240 gives 240 - 18·240/24 = 60, the same
                        // height the curves use for +6 dB.
                        double filterY = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, filter.Boost);
                        double filter2Y;

                        // The Q point is placed 6 dB toward the centre line. The cut-off at -0.2
                        // treats small negative boosts as positive.
                        if (filter.Boost > -0.2)
                        {
                            filter2Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -filter.Boost + 6);
                        }
                        else
                        {
                            filter2Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -filter.Boost - 6);
                        }

                        if (filter.Equals(SelectedFilter))
                        {
                            // Pass filters have no boost, so their handle sits on the 0 dB line at
                            // height/2 and the Q point 6 pixels above it. Left mode moves both on
                            // both axes.
                            if (filter.EQFilterType == FilterType.HP_BW12 || filter.EQFilterType == FilterType.LP_BW12 ||
                                filter.EQFilterType == FilterType.HP_BW24 || filter.EQFilterType == FilterType.LP_BW24)
                            {
                                double filter3Y = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, 0);
                                if (filter.IsFilterEnable == true)
                                {
                                    MoveDragPart(new Point(filterX, filter3Y), new Point(filterX, filter3Y - 6), DragSide.Left, true,
                                          filter.EQFilterType);
                                }
                                else
                                {
                                    MoveDragPart(new Point(filterX, filter3Y), new Point(filterX, filter3Y - 6), DragSide.Left, false,
                                         filter.EQFilterType);
                                }
                            }
                            else
                            {
                                if (filter.IsFilterEnable == true)
                                {
                                    // Other types get the handle at (frequency, boost) and the Q
                                    // point at the 6 dB offset. All mode moves both on both axes.
                                    MoveDragPart(new Point(filterX, filterY), new Point(filterX, filter2Y), DragSide.All, true,
                                        filter.EQFilterType);
                                }
                                else
                                {
                                    MoveDragPart(new Point(filterX, filterY), new Point(filterX, filter2Y), DragSide.All, false,
                                        filter.EQFilterType);
                                }
                            }
                        }
                    }
                    else
                    {
                        PointRenderer pr = _grdSigleFilter.Children[_itemsSource.IndexOf(filter)] as PointRenderer;
                        // Faded in place without recomputing, and pushed below the redrawn curves.
                        pr.SetOpacity(0, 0.3);
                        pr.SetValue(Canvas.ZIndexProperty, 1);
                    }


                }
            }
        }
        private void PlotData(bool redrawAll)
        {
            // Nothing can be drawn until OnApplyTemplate has found PART_MAIN.
            if (_grdFilter == null)
            {
                return;
            }
            if (!_grdFilter.Dispatcher.CheckAccess())
            {
                // Calls from another thread are run synchronously on the grid's dispatcher, since
                // its renderers may only be touched there.
                _grdFilter.Dispatcher.Invoke(new Action(() =>
                {
                    CheckAccessPlotData(redrawAll);
                }));
            }
            else
            {
                CheckAccessPlotData(redrawAll);

            }
        }

        private void DrawAxis()
        {
            // Index 0 is the horizontal 0 dB line through the middle. The lists then take the
            // frequency lines and then the dB lines.
            IList<Line> vline = new List<Line>();
            vline.Add(new Line());

            vline[0].X1 = 0;
            vline[0].X2 = ActualWidth;
            vline[0].Y1 = ActualHeight / 2;
            vline[0].Y2 = ActualHeight / 2;
            vline[0].Stroke = AxisColor;
            // Clearing first keeps repeated calls from stacking duplicate lines.
            _grdaxis.Children.Clear();
            _grdaxis.Children.Add(vline[0]);
            // Position values run from 0 at 20 Hz to 60 at 20 kHz, log10(1000)·20, so mapping 0 to
            // 60 onto the width spans the axis. 200 Hz gives 20, one third of the width.
            int localvarFreqScale = 60;
            int h = 1;

            int step = 1;

            // The step is set before the position is computed, so lines fall at 20, 30 … 90, 100 …
            // 900, 1000 … 9000, 10000 and 20000, 28 lines. The next value, 30000, ends the loop.
            for (int i = (int)MIN_FREQ; i <= MAX_FREQ; i += step, h++)
            {
                if (i >= 10 && i < 100)
                {
                    step = 10;
                }
                else if (i >= 100 && i < 1000)
                {
                    step = 100;
                }
                else if (i >= 1000 && i < 10000)
                {
                    step = 1000;
                }
                else if (i >= 10000 && i < 100000)
                {
                    step = 10000;
                }
                double position = Math.Log10(i / MIN_FREQ) * MIN_FREQ;
                vline.Add(new Line());
                vline[h].X1 = map(localvarFreqScale, 0, ActualWidth, 0, position);
                vline[h].X2 = map(localvarFreqScale, 0, ActualWidth, 0, position);
                vline[h].Y1 = 0;
                vline[h].Y2 = ActualHeight;
                vline[h].StrokeThickness = 1;
                vline[h].Stroke = AxisColor;
                _grdaxis.Children.Add(vline[h]);

            }

            // Horizontal lines every 4 dB from -12 to +12. 0 is skipped because index 0 already
            // draws it, giving six lines. h continues from the frequency loop, so vline[h] is
            // always the line just added.
            for (int i = MIN_BOOST; i <= MAX_BOOST; i += 4)
            {
                if (i != 0)
                {
                    // Maps dB linearly onto 0 to ActualHeight; with height 240, -4 dB gives 80 and
                    // +8 dB gives 200.
                    double pos = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, i);

                    vline.Add(new Line());
                    vline[h].X1 = 0;
                    vline[h].X2 = ActualWidth;
                    vline[h].Y1 = pos;
                    vline[h].Y2 = pos;
                    vline[h].StrokeThickness = 1;
                    vline[h].Stroke = AxisColor;
                    _grdaxis.Children.Add(vline[h]);
                    h++;
                }

            }
        }

        private void MoveDragPart(Point CurrentPt, Point CurrentQPt, DragSide dragSide, bool isVisible, FilterType type)
        {

            // When the filter is disabled, both handle groups are hidden and nothing is moved.
            if (isVisible == true)
            {
                // Pass types hide the Q handle and the vertical arrows, since only frequency
                // applies. Other types show all of them.
                if (type == FilterType.LP_BW12 || type == FilterType.HP_BW12 || type == FilterType.LP_BW24 || type == FilterType.HP_BW24)
                {
                    _partDragQ.Visibility = Visibility.Hidden;
                    _partDragUp.Visibility = Visibility.Hidden;
                    _partDragDown.Visibility = Visibility.Hidden;
                    _partDragContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    _partDragQ.Visibility = Visibility.Visible;
                    _partDragContainer.Visibility = Visibility.Visible;
                    _partDragUp.Visibility = Visibility.Visible;
                    _partDragDown.Visibility = Visibility.Visible;
                }
                // The case decides which coordinates move; each handle is centred on its point by
                // subtracting half its actual size.
                switch (dragSide)
                {

                    // Up and Down moves change only the vertical position of both handles.
                    case DragSide.Up:

                        Canvas.SetTop(_partDragContainer, CurrentPt.Y - (_partDragContainer.ActualHeight / 2));
                        Canvas.SetTop(_partDragQ, CurrentQPt.Y - (_partDragQ.ActualHeight / 2));
                        break;
                    case DragSide.Down:
                        Canvas.SetTop(_partDragContainer, CurrentPt.Y - (_partDragContainer.ActualHeight / 2));
                        Canvas.SetTop(_partDragQ, CurrentQPt.Y - (_partDragQ.ActualHeight / 2));
                        break;
                    // Left sets both coordinates, which is why CheckAccessPlotData uses it to
                    // place pass-filter handles.
                    case DragSide.Left:
                        Canvas.SetLeft(_partDragContainer, CurrentPt.X - (_partDragContainer.ActualWidth / 2));
                        Canvas.SetTop(_partDragContainer, CurrentPt.Y - (_partDragContainer.ActualHeight / 2));
                        Canvas.SetLeft(_partDragQ, CurrentQPt.X - (_partDragQ.ActualWidth / 2));
                        Canvas.SetTop(_partDragQ, CurrentQPt.Y - (_partDragQ.ActualHeight / 2));
                        break;
                    // Right moves only horizontally.
                    case DragSide.Right:
                        Canvas.SetLeft(_partDragContainer, CurrentPt.X - (_partDragContainer.ActualWidth / 2));
                        Canvas.SetLeft(_partDragQ, CurrentQPt.X - (_partDragQ.ActualWidth / 2));
                        break;
                    // All moves both handles on both axes to the boost point and the Q point.
                    case DragSide.All:
                        Canvas.SetTop(_partDragContainer, CurrentPt.Y - (_partDragContainer.ActualHeight / 2));
                        Canvas.SetLeft(_partDragContainer, CurrentPt.X - (_partDragContainer.ActualWidth / 2));
                        Canvas.SetTop(_partDragQ, CurrentQPt.Y - (_partDragQ.ActualHeight / 2));
                        Canvas.SetLeft(_partDragQ, CurrentQPt.X - (_partDragQ.ActualWidth / 2));
                        break;
                }
            }
            else
            {
                _partDragQ.Visibility = Visibility.Hidden;
                _partDragContainer.Visibility = Visibility.Hidden;
            }
        }

        #region Calculate Points
        private Point[] CalculateFiltersPoint(int precision)
        {
            // Index 0 is the left edge at x = 0, indexes 1 and up hold the samples, and the last
            // index is the right edge at x = ActualWidth.
            Point[] vline = new Point[precision + 2];

            double   MIN_LOG = Math.Log10(MIN_FREQ);
            double   MAX_LOG = Math.Log10(MAX_FREQ);
            // With precision 1024 each step is 3/1024 ≈ 0.0029 decades of frequency.
            double   STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;
            double db = 0;

            int j = 1;
            // Each filter's ModuleList is rebuilt first, so the sum below uses current parameters.
            for (int i = 0; i < _itemsSource.Count; i++)
            {
                CalculateFilterModule(precision, _itemsSource[i]);
            }
            // The loop header matches the one in CalculateFilterModule, so the sample count equals
            // each ModuleList's count and j - 1 indexes the same frequency.
            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                if (Math.Pow(10, f) != log)
                {
                    db = 0;
                    foreach (IFilter filter in _itemsSource)
                    {
                        // An empty ModuleList is skipped so the sum stays aligned.
                        if (filter.ModuleList.Count != 0)
                        {
                            db = db + (filter.ModuleList[j - 1]);
                        }
                    }
                    // The clamp to +/-12 dB is applied to the final total only.
                    if (db > MAX_BOOST)
                    {
                        db = MAX_BOOST;
                    }
                    else if (db < MIN_BOOST)
                    {
                        db = MIN_BOOST;
                    }
                }

                // Maps log frequency linearly to x, so each step moves by the same number of
                // pixels.
                vline[j].X = map(MAX_LOG, MIN_LOG, ActualWidth, 0, f);
                // db is negated because y grows downward. +6 dB with height 240 becomes
                // (-6+12)·240/24 = 60, above the middle.
                vline[j].Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -db);

                if (j == 1)
                {
                    // The left edge takes the first sample's level, so the line starts at x = 0.
                    vline[0].X = 0;
                    vline[0].Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -db);
                }
                if (f == MAX_LOG - STEP)
                {
                    // The last element takes the right edge at the same level as the final sample.
                    vline[vline.Count() - 1].X = ActualWidth;
                    vline[vline.Count() - 1].Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -db);
                }
                j++;

            }

            return vline;
        }

        private Point[] CalculateFiltersPoint(int precision, IFilter filter)
        {
            Point[] vline = new Point[precision + 2];

            double MIN_LOG = Math.Log10(MIN_FREQ);
            double MAX_LOG = Math.Log10(MAX_FREQ);
            double STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;
            double db = 0;

            int j = 1;
            // Only this filter's ModuleList is rebuilt, from its current parameters.
            CalculateFilterModule(precision, filter);
            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                if (Math.Pow(10, f) != log)
                {
                    db = 0;
                    if (filter.ModuleList.Count != 0)
                    {
                        // Each sample is clamped to ±12 dB on its own, unlike the summed curve,
                        // which clamps the total.
                        if ((filter.ModuleList[j - 1] >= MIN_BOOST) && (filter.ModuleList[j - 1] <= MAX_BOOST))
                        {
                            db = filter.ModuleList[j - 1];
                        }
                        else if (filter.ModuleList[j - 1] > MAX_BOOST)
                        {
                            db = MAX_BOOST;
                        }
                        else if (filter.ModuleList[j - 1] < MIN_BOOST)
                        {
                            db = MIN_BOOST;
                        }
                    }
                }

                vline[j].X = map(MAX_LOG, MIN_LOG, ActualWidth, 0, f);
                vline[j].Y = map(MAX_BOOST, MIN_BOOST, ActualHeight, 0, -db);

                j++;

            }

            // Both edges are pinned to the 0 dB line, so with a fill brush the shape closes along
            // the centre line.
            vline[0].X = 0;
            vline[0].Y = ActualHeight / 2;

            vline[vline.Count() - 1].X = ActualWidth;
            vline[vline.Count() - 1].Y = ActualHeight / 2;

            return vline;
        }

        private Point[] CalculateFiltersFasePoint(int precision)
        {
            Point[] vline = new Point[precision + 2];

            double MIN_LOG = Math.Log10(MIN_FREQ);
            double MAX_LOG = Math.Log10(MAX_FREQ);
            double STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;
            double phase = 0;

            int j = 1;
            for (int i = 0; i < _itemsSource.Count; i++)
            {
                // Every filter's FaseList is rebuilt with the same loop header, so j - 1 indexes
                // the same frequency in each.
                CalculateFilterFase(precision, _itemsSource[i]);
            }
            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                if (Math.Pow(10, f) != log)
                {
                    double sum = 0;
                    foreach (IFilter filter in _itemsSource)
                    {
                        // Phases in degrees add because the filters' responses multiply.
                        sum = sum + filter.FaseList[j - 1];
                    }
                    phase = sum;
                }
                // A single ±360 correction: a sum of 270° is drawn as -90°.
                if (phase > 180)
                {
                    phase -= 360;
                }
                else if (phase < -180)
                {
                    phase += 360;
                }
                vline[j].X = map(MAX_LOG, MIN_LOG, ActualWidth, 0, f);
                // +180° is at the top and -180° at the bottom; 90° with height 240 gives
                // (-90+180)·240/360 = 60.
                vline[j].Y = map(180, -180, ActualHeight, 0, -phase);

                j++;

            }

            vline[0].X = 0;
            vline[0].Y = ActualHeight / 2;

            vline[vline.Count() - 1].X = ActualWidth;
            vline[vline.Count() - 1].Y = ActualHeight / 2;

            return vline;
        }

        private Point[] CalculateFiltersFasePoint(int precision, IFilter filter)
        {
            Point[] vline = new Point[precision + 2];

            double MIN_LOG = Math.Log10(MIN_FREQ);
            double MAX_LOG = Math.Log10(MAX_FREQ);
            double STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;
            double phase = 0;

            int j = 1;

            CalculateFilterFase(precision, filter);
            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                if (Math.Pow(10, f) != log)
                {

                    // No wrap is needed here because Complex.Phase lies in -π to π, so each value
                    // is already within ±180°.
                    phase = filter.FaseList[j - 1];

                }

                vline[j].X = map(MAX_LOG, MIN_LOG, ActualWidth, 0, f);
                vline[j].Y = map(180, -180, ActualHeight, 0, -phase);

                j++;

            }

            vline[0].X = 0;
            vline[0].Y = ActualHeight / 2;

            vline[vline.Count() - 1].X = ActualWidth;
            vline[vline.Count() - 1].Y = ActualHeight / 2;

            return vline;
        }
        #endregion

        public static double map(double rifMax, double rifMin, double Max, double Min, double rifX)
        {
            // Linear map of rifX from the range [rifMin, rifMax] onto [Min, Max], and either range
            // may be reversed. map(12, -12, 240, 0, -6) = (-6+12)·240/24 + 0 = 60.
            return (((rifX - rifMin) * (Max - Min)) / (rifMax - rifMin)) + Min;
        }

        #region filter calc

        private void CalculateFilterFase(double precision, IFilter filter)
        {
            double MIN_LOG = Math.Log10(MIN_FREQ);
            double MAX_LOG = Math.Log10(MAX_FREQ);
            double STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;

            // The list is cleared and refilled, so its length equals this loop's sample count.
            filter.FaseList.Clear();

            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                double hertz = Math.Pow(10, f);

                if (hertz != log)
                {
                    Complex fdt = CalculateFilterFdt(hertz, filter.Frequency, filter.Boost, filter.Q, filter.EQFilterType);
                    // Complex.Phase is in radians, and the multiplication converts it to degrees.
                    filter.FaseList.Add(fdt.Phase * 180 / Math.PI);
                }
            }
        }

        private void CalculateFilterModule(double precision, IFilter filter)
        {
            double MIN_LOG = Math.Log10(MIN_FREQ);
            double MAX_LOG = Math.Log10(MAX_FREQ);
            double STEP = (MAX_LOG - MIN_LOG) / precision;
            double log = 0;

            // Cleared and refilled with one value per sample, in the same frequency order the
            // point builders walk.
            filter.ModuleList.Clear();

            for (double f = MIN_LOG; f < MAX_LOG; f += STEP)
            {
                double hertz = Math.Pow(10, f);

                if (hertz != log)
                {
                    if (!filter.IsFilterEnable)
                    {
                        // A disabled filter contributes 20·log10(1) = 0 dB at each sample, leaving
                        // the sum unchanged.
                        filter.ModuleList.Add(MIN_FREQ * Math.Log10(1));
                    }
                    else
                    {

                        if (filter.EQFilterType == FilterType.HP_BW12 || filter.EQFilterType == FilterType.LP_BW12)
                        {
                            // 20·log10 of the magnitude gives decibels. The 12 dB/octave types
                            // halve that value, while the 24 dB/octave types, which use the same
                            // formula, keep it whole.
                            filter.ModuleList.Add(MIN_FREQ * Math.Log10(CalculateFilterFdt(hertz, filter.Frequency, filter.Boost, filter.Q, filter.EQFilterType).Magnitude) / 2);
                        }
                        else
                        {
                            filter.ModuleList.Add(MIN_FREQ * Math.Log10(CalculateFilterFdt(hertz, filter.Frequency, filter.Boost, filter.Q, filter.EQFilterType).Magnitude));
                        }
                    }
                }
            }
        }

        private Complex CalculateFilterFdt(double f, double fzero, double boost, double Q , FilterType FilterType)
        {
            double SUB = 40;
            
            

            // Non-positive frequencies or Q give a zero Complex. Its magnitude 0 becomes negative
            // infinity dB, which the point builders clamp to -12.
            if ((f <= 0) || (fzero <= 0) || (Q <= 0))
            {
                return new Complex();
            }

            Complex z;
            try
            {
                // boost/40 sets dgain so that dgain² equals the linear gain 10^(boost/20); boost
                // 12 gives dgain ≈ 1.995.
                double dgain = Math.Pow(10, (boost / SUB));
                double c = 2 * Math.PI * fzero;
                // The 2π factors cancel, so nf is the ratio f/fzero; 2000 Hz against a 1000 Hz
                // centre gives nf = 2.
                double nf = 2 * Math.PI * f / c;
                double re;
                double im;
                double mod;

                switch (FilterType)
                {
                    // Biquad formula for peak.
                    case FilterType.PEQ:
                        // At nf = 1 the value named re reduces to 1/(dgain·Q)² and im to 1/Q², so
                        // the result is dgain² = 10^(boost/20). Boost at the centre frequency is
                        // therefore exact in dB.
                        re = (Math.Pow(1 - Math.Pow(nf, 2), 2) + (Math.Pow(nf * (1 / (dgain * Q)), 2)));
                        im = Math.Pow(nf / Q, 2) + Math.Pow((1 - Math.Pow(nf, 2)), 2);
                        mod = (1 - Math.Pow(nf, 2)) * (((dgain * nf) / Q) - (nf / (dgain * Q)));
                        z = new Complex(im / re, mod / re);
                        break;
                    // Biquad formula for low shelves.
                    case FilterType.LO_SHELF:
                        // At nf = 0 this gives im/re = dgain², so the low shelf reaches the full
                        // boost at low frequencies.
                        re = (Math.Pow(1 - (dgain * Math.Pow(nf, 2)), 2) + (dgain * Math.Pow((nf / Q), 2)));
                        im = dgain * (((dgain - Math.Pow(nf, 2)) * (1 - (dgain * Math.Pow(nf, 2)))) + (dgain * Math.Pow((nf / Q), 2)));
                        mod = dgain * nf * ((Math.Sqrt(dgain) / Q) * (1 - dgain) * (1 + Math.Pow(nf, 2)));
                        z = new Complex(im / re, mod / re);
                        break;
                    // Biquad formula for high shelves.
                    case FilterType.HI_SHELF:
                        // At nf = 0 the values named im and mod are both dgain², so the high shelf
                        // is flat, 0 dB, at low frequencies.
                        im = dgain * (((1 - dgain * Math.Pow(nf, 2)) * (dgain - Math.Pow(nf, 2))) + Math.Pow(Math.Sqrt(dgain) / Q * nf, 2));
                        re = dgain * (nf * (Math.Sqrt(dgain) / Q) * (dgain - 1 + Math.Pow(nf, 2) * (dgain - 1)));
                        mod = Math.Pow(dgain - Math.Pow(nf, 2), 2) + Math.Pow(Math.Sqrt(dgain) / Q * nf, 2);
                        z = new Complex(im / mod, re / mod);
                        break;
                    // Biquad formula for out of band.
                    case FilterType.HP_BW12:
                        // At nf = 1 this gives √2/2 ≈ 0.707, or -3 dB; for large nf the ratio
                        // tends to 1, so high frequencies pass at 0 dB.
                        re = Math.Pow(nf, 4) - Math.Pow(nf, 2);
                        im = Math.Sqrt(2) * Math.Pow(nf, 3);
                        mod = 1 + Math.Pow(nf, 4);
                        z = new Complex(re / mod, im / mod);
                        break;
                    case FilterType.LP_BW12:
                        // At nf = 0 this gives 1, 0 dB, and at nf = 1 a magnitude of 0.707, -3 dB
                        // before any halving.
                        re = 1 - Math.Pow(nf, 2);
                        im = -Math.Sqrt(2) * nf;
                        mod = 1 + Math.Pow(nf, 4);
                        z = new Complex(re / mod, im / mod);
                        break;
                    // The same formula as the 12 dB/octave high-pass; the two differ only in
                    // CalculateFilterModule's halving.
                    case FilterType.HP_BW24:
                        re = Math.Pow(nf, 4) - Math.Pow(nf, 2);
                        im = Math.Sqrt(2) * Math.Pow(nf, 3);
                        mod = 1 + Math.Pow(nf, 4);
                        z = new Complex(re / mod, im / mod);
                        break;
                    case FilterType.LP_BW24:
                        re = 1 - Math.Pow(nf, 2);
                        im = -Math.Sqrt(2) * nf;
                        mod = 1 + Math.Pow(nf, 4);
                        z = new Complex(re / mod, im / mod);
                        break;
                    default:
                        // Unhandled filter types give a zero response, which ends up clamped to
                        // -12 dB.
                        z = new Complex();
                        break;
                }

                return z;
            }
            catch
            {
                // Any exception during the arithmetic gives the same zero response as invalid
                // input.
                return new Complex();
            }
        }

        #endregion
    }
}
