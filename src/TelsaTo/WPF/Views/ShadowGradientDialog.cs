/*
 * Defines a modal WPF dialog for editing a text shadow and a text gradient, and shows them on a
 * sample label as the user edits. The constructor builds every control in code and keeps
 * references in fields. The slider, checkbox and angle-combo events all call UpdatePreview, which
 * redraws the sample from the current control state. The caller sets the public properties, and
 * the Loaded handler pushes them into the controls. OK copies the control state back, while each
 * colour picker writes its property as soon as a colour is accepted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Text;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Dialog for configuring the shadow and gradient effects of the result text
    /// </summary>
    public class ShadowGradientDialog : Window
    {
        /// <summary>
        /// The shadow defaults match the fallbacks used in UpdatePreview and BtnOk_Click when a
        /// slider is null: 0.5, 3 and 5.
        /// </summary>
        private bool _enableShadow = true;
        private Color _shadowColor = Colors.Black;
        private double _shadowOpacity = 0.5;
        private double _shadowDepth = 3;
        private double _shadowBlur = 5;

        private bool _enableGradient = false;
        private Color _gradientStartColor = Colors.White;
        private Color _gradientEndColor = Colors.Gold;
        /// <summary>
        /// Only 0, 90, 180 and 270 can be chosen in the angle combo, so any other value set by a
        /// caller is shown and saved as 180.
        /// </summary>
        private int _gradientAngle = 90;

        public bool EnableShadow { get => _enableShadow; set => _enableShadow = value; }
        public Color ShadowColor { get => _shadowColor; set => _shadowColor = value; }
        public double ShadowOpacity { get => _shadowOpacity; set => _shadowOpacity = value; }
        public double ShadowDepth { get => _shadowDepth; set => _shadowDepth = value; }
        public double ShadowBlur { get => _shadowBlur; set => _shadowBlur = value; }

        public bool EnableGradient { get => _enableGradient; set => _enableGradient = value; }
        public Color GradientStartColor { get => _gradientStartColor; set => _gradientStartColor = value; }
        public Color GradientEndColor { get => _gradientEndColor; set => _gradientEndColor = value; }
        public int GradientAngle { get => _gradientAngle; set => _gradientAngle = value; }

        /// <summary>
        /// The controls are built in InitializeComponent and kept here so that the preview, OK and
        /// Loaded code can read and write them.
        /// </summary>
        private CheckBox? _chkEnableShadow;
        private CheckBox? _chkEnableGradient;
        private Border? _borderShadowColorPreview;
        private Border? _borderStartColorPreview;
        private Border? _borderEndColorPreview;
        private Slider? _sliderOpacity;
        private Slider? _sliderDepth;
        private Slider? _sliderBlur;
        private ComboBox? _cmbGradientAngle;
        private TextBlock? _txtPreview;
        private Border? _previewBorder;

        public ShadowGradientDialog()
        {
            // The title and all captions come from StringTable.
            Title = StringTable.StringAt110();
            Width = 500;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

            // The controls are seeded from the property defaults, because a caller can set
            // properties only after the constructor returns.
            InitializeComponent();
        }

        /// <summary>
        /// The 11 row definitions must stay in the same order as the rowIndex++ calls, since each
        /// panel gets its row from that counter. Slider lambdas update their value label before
        /// they refresh the preview.
        /// </summary>
        private void InitializeComponent()
        {
            ScrollViewer scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            Grid mainGrid = new Grid { Margin = new Thickness(15) };

            // Define rows
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Enable Shadow
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Color
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Opacity
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Depth
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Blur
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) }); // Enable Gradient
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Start Color
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // End Color
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) }); // Angle
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(130) }); // Preview
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) }); // OK/Cancel

            int rowIndex = 0;

            // Shadow Enable
            _chkEnableShadow = new CheckBox
            {
                Content = StringTable.StringAt111(),
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            _chkEnableShadow.Checked += OnPreviewChanged;
            _chkEnableShadow.Unchecked += OnPreviewChanged;
            Grid.SetRow(_chkEnableShadow, rowIndex++);

            // Shadow Color
            StackPanel shadowColorPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            shadowColorPanel.Children.Add(new TextBlock { Text = StringTable.StringAt112(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            Button btnShadowColor = new Button { Content = StringTable.StringAt113(), Width = 90, Height = 24, Margin = new Thickness(5, 0, 0, 0), FontSize = 11 };
            btnShadowColor.Click += BtnShadowColor_Click;
            _borderShadowColorPreview = new Border { Width = 30, Height = 20, Background = new SolidColorBrush(ShadowColor), Margin = new Thickness(5, 0, 0, 0), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.Gray), CornerRadius = new CornerRadius(3) };
            shadowColorPanel.Children.Add(btnShadowColor);
            shadowColorPanel.Children.Add(_borderShadowColorPreview);
            Grid.SetRow(shadowColorPanel, rowIndex++);

            // Shadow Opacity
            StackPanel opacityPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            opacityPanel.Children.Add(new TextBlock { Text = StringTable.StringAt114(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            _sliderOpacity = new Slider { Minimum = 0.1, Maximum = 1.0, Value = ShadowOpacity, Width = 150, Margin = new Thickness(5, 0, 0, 0), TickFrequency = 0.1, IsSnapToTickEnabled = true };
            TextBlock txtOpacityValue = new TextBlock { Text = ShadowOpacity.ToString(StringTable.StringAt115()), Width = 30, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            _sliderOpacity.ValueChanged += (s, e) => { txtOpacityValue.Text = _sliderOpacity.Value.ToString(StringTable.StringAt115()); OnPreviewChanged(s, e); };
            opacityPanel.Children.Add(_sliderOpacity);
            opacityPanel.Children.Add(txtOpacityValue);
            Grid.SetRow(opacityPanel, rowIndex++);

            // Shadow Depth
            StackPanel depthPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            depthPanel.Children.Add(new TextBlock { Text = StringTable.StringAt116(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            _sliderDepth = new Slider { Minimum = 0, Maximum = 10, Value = ShadowDepth, Width = 150, Margin = new Thickness(5, 0, 0, 0), TickFrequency = 1, IsSnapToTickEnabled = true };
            TextBlock txtDepthValue = new TextBlock { Text = ShadowDepth.ToString(StringTable.StringAt25()), Width = 30, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            _sliderDepth.ValueChanged += (s, e) => { txtDepthValue.Text = _sliderDepth.Value.ToString(StringTable.StringAt25()); OnPreviewChanged(s, e); };
            depthPanel.Children.Add(_sliderDepth);
            depthPanel.Children.Add(txtDepthValue);
            Grid.SetRow(depthPanel, rowIndex++);

            // Shadow Blur
            StackPanel blurPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            blurPanel.Children.Add(new TextBlock { Text = StringTable.StringAt117(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            _sliderBlur = new Slider { Minimum = 0, Maximum = 20, Value = ShadowBlur, Width = 150, Margin = new Thickness(5, 0, 0, 0), TickFrequency = 1, IsSnapToTickEnabled = true };
            TextBlock txtBlurValue = new TextBlock { Text = ShadowBlur.ToString(StringTable.StringAt25()), Width = 30, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            _sliderBlur.ValueChanged += (s, e) => { txtBlurValue.Text = _sliderBlur.Value.ToString(StringTable.StringAt25()); OnPreviewChanged(s, e); };
            blurPanel.Children.Add(_sliderBlur);
            blurPanel.Children.Add(txtBlurValue);
            Grid.SetRow(blurPanel, rowIndex++);

            // Gradient Enable
            _chkEnableGradient = new CheckBox
            {
                Content = StringTable.StringAt118(),
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            _chkEnableGradient.Checked += OnPreviewChanged;
            _chkEnableGradient.Unchecked += OnPreviewChanged;
            Grid.SetRow(_chkEnableGradient, rowIndex++);

            // Gradient Start Color
            StackPanel startColorPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            startColorPanel.Children.Add(new TextBlock { Text = StringTable.StringAt119(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            Button btnStartColor = new Button { Content = StringTable.StringAt113(), Width = 90, Height = 24, Margin = new Thickness(5, 0, 0, 0), FontSize = 11 };
            btnStartColor.Click += BtnStartColor_Click;
            _borderStartColorPreview = new Border { Width = 30, Height = 20, Background = new SolidColorBrush(GradientStartColor), Margin = new Thickness(5, 0, 0, 0), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.Gray), CornerRadius = new CornerRadius(3) };
            startColorPanel.Children.Add(btnStartColor);
            startColorPanel.Children.Add(_borderStartColorPreview);
            Grid.SetRow(startColorPanel, rowIndex++);

            // Gradient End Color
            StackPanel endColorPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            endColorPanel.Children.Add(new TextBlock { Text = StringTable.StringAt120(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            Button btnEndColor = new Button { Content = StringTable.StringAt113(), Width = 90, Height = 24, Margin = new Thickness(5, 0, 0, 0), FontSize = 11 };
            btnEndColor.Click += BtnEndColor_Click;
            _borderEndColorPreview = new Border { Width = 30, Height = 20, Background = new SolidColorBrush(GradientEndColor), Margin = new Thickness(5, 0, 0, 0), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.Gray), CornerRadius = new CornerRadius(3) };
            endColorPanel.Children.Add(btnEndColor);
            endColorPanel.Children.Add(_borderEndColorPreview);
            Grid.SetRow(endColorPanel, rowIndex++);

            // Gradient Angle
            StackPanel anglePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            anglePanel.Children.Add(new TextBlock { Text = StringTable.StringAt121(), Width = 70, VerticalAlignment = VerticalAlignment.Center });
            _cmbGradientAngle = new ComboBox { Width = 140, Height = 25, Margin = new Thickness(5, 0, 0, 0), FontSize = 11 };
            _cmbGradientAngle.Items.Add(StringTable.StringAt122());
            _cmbGradientAngle.Items.Add(StringTable.StringAt123());
            _cmbGradientAngle.Items.Add(StringTable.StringAt124());
            _cmbGradientAngle.Items.Add(StringTable.StringAt125());
            _cmbGradientAngle.SelectedIndex = GradientAngle == 90 ? 0 : GradientAngle == 270 ? 1 : GradientAngle == 0 ? 2 : 3;
            _cmbGradientAngle.SelectionChanged += OnPreviewChanged;
            anglePanel.Children.Add(_cmbGradientAngle);
            Grid.SetRow(anglePanel, rowIndex++);

            // Preview
            StackPanel previewPanel = new StackPanel { Margin = new Thickness(0, 5, 0, 0) };
            Grid.SetRow(previewPanel, rowIndex++);
            previewPanel.Children.Add(new TextBlock { Text = StringTable.StringAt126(), FontWeight = FontWeights.Bold, FontSize = 12, Margin = new Thickness(0, 0, 0, 5) });
            _previewBorder = new Border { Height = 60, Background = new SolidColorBrush(Colors.Red), CornerRadius = new CornerRadius(5), Margin = new Thickness(0, 0, 0, 0) };
            _txtPreview = new TextBlock { Text = StringTable.StringAt84(), FontSize = 28, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Colors.White), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            _previewBorder.Child = _txtPreview;
            previewPanel.Children.Add(_previewBorder);

            // Buttons
            StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(buttonPanel, rowIndex);

            Button btnOk = new Button { Content = StringTable.StringAt85(), Width = 90, Height = 30, Background = new SolidColorBrush(Color.FromRgb(0, 120, 180)), Foreground = new SolidColorBrush(Colors.White), BorderThickness = new Thickness(0) };
            btnOk.Click += BtnOk_Click;

            Button btnCancel = new Button { Content = StringTable.StringAt86(), Width = 90, Height = 30, Margin = new Thickness(10, 0, 0, 0), IsCancel = true };

            buttonPanel.Children.Add(btnOk);
            buttonPanel.Children.Add(btnCancel);

            mainGrid.Children.Add(_chkEnableShadow);
            mainGrid.Children.Add(shadowColorPanel);
            mainGrid.Children.Add(opacityPanel);
            mainGrid.Children.Add(depthPanel);
            mainGrid.Children.Add(blurPanel);
            mainGrid.Children.Add(_chkEnableGradient);
            mainGrid.Children.Add(startColorPanel);
            mainGrid.Children.Add(endColorPanel);
            mainGrid.Children.Add(anglePanel);
            mainGrid.Children.Add(previewPanel);
            mainGrid.Children.Add(buttonPanel);

            scrollViewer.Content = mainGrid;
            Content = scrollViewer;

            Loaded += ShadowGradientDialog_Loaded;
        }

        /// <summary>
        /// Rebuilds both effects from the controls on every call, rather than only the colours,
        /// which are read from the properties.
        /// </summary>
        private void UpdatePreview()
        {
            // Returns without drawing if the preview label has not been built.
            if (_txtPreview == null) return;

            // Reset text effects
            _txtPreview.Effect = null;
            // The effect and foreground are reset first, so that unticking a box removes an effect
            // applied earlier.
            _txtPreview.Foreground = new SolidColorBrush(Colors.White);

            // Apply shadow effect
            if (_chkEnableShadow?.IsChecked == true)
            {
                // A Direction of 270 casts the shadow straight below the text. The sliders are
                // read directly, so the preview follows them before OK is pressed.
                _txtPreview.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = ShadowColor,
                    Opacity = _sliderOpacity?.Value ?? 0.5,
                    ShadowDepth = _sliderDepth?.Value ?? 3,
                    BlurRadius = _sliderBlur?.Value ?? 5,
                    Direction = 270
                };
            }

            // Apply gradient
            if (_chkEnableGradient?.IsChecked == true)
            {
                // Index-to-angle map follows the combo item order: 0→90, 1→270, 2→0, 3→180. No
                // selection (-1) falls back to 90. It must match the copy in BtnOk_Click and the
                // reverse maps in InitializeComponent and the Loaded handler, where any unlisted
                // angle, such as 45, selects index 3 (180).
                int angle = _cmbGradientAngle?.SelectedIndex == 0 ? 90 :
                           _cmbGradientAngle?.SelectedIndex == 1 ? 270 :
                           _cmbGradientAngle?.SelectedIndex == 2 ? 0 :
                           _cmbGradientAngle?.SelectedIndex == 3 ? 180 : 90;

                // The angle is in degrees: 0 gives a horizontal blend and 90 a vertical one, from
                // the start colour to the end colour.
                _txtPreview.Foreground = new LinearGradientBrush(GradientStartColor, GradientEndColor, angle);
            }
        }

        /// <summary>
        /// Shared by the checkboxes, the combo's SelectionChanged and the slider lambdas. Their
        /// argument types all derive from RoutedEventArgs.
        /// </summary>
        private void OnPreviewChanged(object? sender, RoutedEventArgs? e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// A cancelled picker leaves the property and swatch unchanged. An accepted colour is
        /// stored at once, not on OK.
        /// </summary>
        private void BtnShadowColor_Click(object? sender, RoutedEventArgs? e)
        {
            var colorDialog = new ColorSelectionDialog
            {
                Owner = this,
                CurrentColor = ShadowColor
            };

            if (colorDialog.ShowDialog() == true)
            {
                ShadowColor = colorDialog.SelectedColor;
                if (_borderShadowColorPreview != null)
                {
                    _borderShadowColorPreview.Background = new SolidColorBrush(ShadowColor);
                }
                UpdatePreview();
            }
        }

        /// <summary>
        /// Same flow as BtnShadowColor_Click, for the gradient start colour.
        /// </summary>
        private void BtnStartColor_Click(object? sender, RoutedEventArgs? e)
        {
            var colorDialog = new ColorSelectionDialog
            {
                Owner = this,
                CurrentColor = GradientStartColor
            };

            if (colorDialog.ShowDialog() == true)
            {
                GradientStartColor = colorDialog.SelectedColor;
                if (_borderStartColorPreview != null)
                {
                    _borderStartColorPreview.Background = new SolidColorBrush(GradientStartColor);
                }
                UpdatePreview();
            }
        }

        /// <summary>
        /// Same flow as BtnShadowColor_Click, for the gradient end colour.
        /// </summary>
        private void BtnEndColor_Click(object? sender, RoutedEventArgs? e)
        {
            var colorDialog = new ColorSelectionDialog
            {
                Owner = this,
                CurrentColor = GradientEndColor
            };

            if (colorDialog.ShowDialog() == true)
            {
                GradientEndColor = colorDialog.SelectedColor;
                if (_borderEndColorPreview != null)
                {
                    _borderEndColorPreview.Background = new SolidColorBrush(GradientEndColor);
                }
                UpdatePreview();
            }
        }

        /// <summary>
        /// Copies the checkboxes, sliders and angle into the properties. The colours are not copied
        /// here, because the pickers already stored them.
        /// </summary>
        private void BtnOk_Click(object? sender, RoutedEventArgs? e)
        {
            EnableShadow = _chkEnableShadow?.IsChecked == true;
            ShadowOpacity = _sliderOpacity?.Value ?? 0.5;
            ShadowDepth = _sliderDepth?.Value ?? 3;
            ShadowBlur = _sliderBlur?.Value ?? 5;

            EnableGradient = _chkEnableGradient?.IsChecked == true;
            GradientAngle = _cmbGradientAngle?.SelectedIndex == 0 ? 90 :
                           _cmbGradientAngle?.SelectedIndex == 1 ? 270 :
                           _cmbGradientAngle?.SelectedIndex == 2 ? 0 :
                           _cmbGradientAngle?.SelectedIndex == 3 ? 180 : 90;

            // Setting DialogResult makes ShowDialog return true. Cancel relies on IsCancel
            // instead.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Checkboxes, sliders, the angle and colour swatches are synced again here because the
        /// constructor builds the controls before any property set after construction can take effect.
        /// </summary>
        private void ShadowGradientDialog_Loaded(object? sender, RoutedEventArgs? e)
        {
            if (_chkEnableShadow != null)
            {
                _chkEnableShadow.IsChecked = EnableShadow;
            }
            // RangeBase clamps these values to each slider's range. For example, an opacity of
            // 0.05 is shown as 0.1, and that is what OK saves.
            if (_sliderOpacity != null) _sliderOpacity.Value = ShadowOpacity;
            if (_sliderDepth != null) _sliderDepth.Value = ShadowDepth;
            if (_sliderBlur != null) _sliderBlur.Value = ShadowBlur;
            if (_cmbGradientAngle != null)
            {
                // Changing the selection raises SelectionChanged, which refreshes the preview.
                _cmbGradientAngle.SelectedIndex = GradientAngle == 90 ? 0 : GradientAngle == 270 ? 1 : GradientAngle == 0 ? 2 : 3;
            }
            if (_chkEnableGradient != null)
            {
                _chkEnableGradient.IsChecked = EnableGradient;
            }
            if (_borderShadowColorPreview != null)
            {
                _borderShadowColorPreview.Background = new SolidColorBrush(ShadowColor);
            }
            if (_borderStartColorPreview != null)
            {
                _borderStartColorPreview.Background = new SolidColorBrush(GradientStartColor);
            }
            if (_borderEndColorPreview != null)
            {
                _borderEndColorPreview.Background = new SolidColorBrush(GradientEndColor);
            }
            // Called explicitly, because when every value already equals the control's value, no
            // change event fires to draw the preview.
            UpdatePreview();
        }
    }
}
