/*
 * Draws a row of step images in a one-row Grid, showing the current step with its own image and
 * width and the others with the unselected ones. Changes to the step count, the current step or
 * either size rebuild the whole Grid through RecalcGrid. Image changes only reassign Source on the
 * existing Images array through SetImages. Spacing changes only patch ColumnSpacing on the Grid
 * already in Content. Images is null until the first rebuild, so RecalcGrid must run before
 * SetImages can touch any image.
 */
using Xamarin.Forms;

namespace Veltalix.Forms.Controls
{
    public class StepIndicator : ContentView
    {
        /// <summary>
        /// The unselected size sets the width of every non-current column and also the height of
        /// the single row. That row height caps how tall the selected image can be.
        /// </summary>
        public static BindableProperty UnselectedStepsSizeProperty = BindableProperty.Create(
            nameof(UnselectedStepsSize),
            typeof(double),
            typeof(StepIndicator),
            6.0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => RecalcGrid((StepIndicator)bindable)
        );

        /// <summary>
        /// Both sizes default to 6, so selected and unselected steps look alike until one is
        /// changed.
        /// </summary>
        public static BindableProperty SelectedStepsSizeProperty = BindableProperty.Create(
            nameof(SelectedStepsSize),
            typeof(double),
            typeof(StepIndicator),
            6.0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => RecalcGrid((StepIndicator)bindable)
        );

        /// <summary>
        /// Spacing does not rebuild the Grid. SetSpacing copies it onto the current Grid, and the
        /// next RecalcGrid reads it again.
        /// </summary>
        public static BindableProperty StepsSpacingProperty = BindableProperty.Create(
            nameof(StepsSpacing),
            typeof(double),
            typeof(StepIndicator),
            6.0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => SetSpacing((StepIndicator)bindable)
        );

        /// <summary>
        /// With the default of 0 steps, RecalcGrid produces an empty Grid with no images.
        /// </summary>
        public static BindableProperty NumberOfStepsProperty = BindableProperty.Create(
            nameof(NumberOfSteps),
            typeof(int),
            typeof(StepIndicator),
            0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => RecalcGrid((StepIndicator)bindable)
        );

        /// <summary>
        /// Zero-based index. Any value outside 0 to NumberOfSteps-1 draws every step with the
        /// unselected width and image.
        /// </summary>
        public static BindableProperty CurrentStepProperty = BindableProperty.Create(
            nameof(CurrentStep),
            typeof(int),
            typeof(StepIndicator),
            0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => RecalcGrid((StepIndicator)bindable)
        );
        
        /// <summary>
        /// Changing either image source reassigns Source on the existing images and never rebuilds
        /// the Grid.
        /// </summary>
        public static BindableProperty UnselectedStepImageProperty = BindableProperty.Create(
            nameof(UnselectedStepImage),
            typeof(ImageSource),
            typeof(StepIndicator),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => SetImages((StepIndicator)bindable)
        );

        public static BindableProperty SelectedStepImageProperty = BindableProperty.Create(
            nameof(SelectedStepImage),
            typeof(ImageSource),
            typeof(StepIndicator),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => SetImages((StepIndicator)bindable)
        );

        /// <summary>
        /// Holds the images of the last built Grid, indexed by step. RecalcGrid replaces it and
        /// SetImages reads it.
        /// </summary>
        private Image[]  _images;
        private Image[] Images
        {
            get => _images;
            set
            {
                if (Equals(Images, value))
                {
                    return; 
                }

                _images = value;

                OnPropertyChanged(nameof(Images));
            }
        }

        /// <summary>
        /// Each public setter returns on an equal value before SetValue, so neither the bindable
        /// callback nor the notification runs.
        /// </summary>
        public double StepsSpacing
        {
            get => (double)GetValue(StepsSpacingProperty);
            set
            {
                if (StepsSpacing == value)
                {
                    return;
                }

                SetValue(StepsSpacingProperty, value);

                OnPropertyChanged(nameof(StepsSpacing));
            }
        }

        public double UnselectedStepsSize
        {
            get => (double)GetValue(UnselectedStepsSizeProperty);
            set
            {
                if (UnselectedStepsSize == value)
                {
                    return;
                }

                SetValue(UnselectedStepsSizeProperty, value);

                OnPropertyChanged(nameof(UnselectedStepsSize));
            }
        }

        public double SelectedStepsSize
        {
            get => (double)GetValue(SelectedStepsSizeProperty);
            set
            {
                if (SelectedStepsSize == value)
                {
                    return;
                }

                SetValue(SelectedStepsSizeProperty, value);

                OnPropertyChanged(nameof(SelectedStepsSize));
            }
        }

        public int CurrentStep
        {
            get => (int)GetValue(CurrentStepProperty);
            set
            {
                if (CurrentStep == value)
                {
                    return;
                }

                SetValue(CurrentStepProperty, value);

                OnPropertyChanged(nameof(CurrentStep));
            }
        }

        public int NumberOfSteps
        {
            get => (int)GetValue(NumberOfStepsProperty);
            set
            {
                if (NumberOfSteps == value)
                {
                    return;
                }

                SetValue(NumberOfStepsProperty, value);

                OnPropertyChanged(nameof(NumberOfSteps));
            }
        }

        public ImageSource SelectedStepImage
        {
            get => (ImageSource)GetValue(SelectedStepImageProperty);
            set
            {
                if (Equals(SelectedStepImage, value))
                {
                    return;
                }

                SetValue(SelectedStepImageProperty, value);

                OnPropertyChanged(nameof(SelectedStepImage));
            }
        }

        public ImageSource UnselectedStepImage
        {
            get => (ImageSource)GetValue(UnselectedStepImageProperty);
            set
            {
                if (Equals(UnselectedStepImage, value))
                {
                    return;
                }

                SetValue(UnselectedStepImageProperty, value);

                OnPropertyChanged(nameof(UnselectedStepImage));
            }
        }

        /// <summary>
        /// Builds a fresh Grid and images from the current property values and swaps it in as
        /// Content. Every earlier column, image and spacing patch is discarded.
        /// </summary>
        private static void RecalcGrid(StepIndicator stepIndicator)
        {
            var grid = new Grid
            {
                ColumnSpacing = stepIndicator.StepsSpacing,
                RowSpacing = 0
            };

            // The row uses the unselected size even for the current step, so a larger selected
            // size widens only that step's column.
            var rowDef = new RowDefinition { Height = stepIndicator.UnselectedStepsSize };
            grid.RowDefinitions = new RowDefinitionCollection {rowDef};

            grid.ColumnDefinitions = new ColumnDefinitionCollection();
            for (var i = 0; i < stepIndicator.NumberOfSteps; i++)
            {
                // Example: 4 steps, CurrentStep 1, selected 12, unselected 6 gives column widths
                // 6, 12, 6, 6.
                var colDef = new ColumnDefinition { Width = i == stepIndicator.CurrentStep ? stepIndicator.SelectedStepsSize : stepIndicator.UnselectedStepsSize };
                grid.ColumnDefinitions.Add(colDef);
            }

            // A new array on each rebuild keeps Images.Length equal to NumberOfSteps, and
            // SetImages relies on that when it indexes by step.
            stepIndicator.Images = new Image[stepIndicator.NumberOfSteps];

            for (var i = 0; i < stepIndicator.NumberOfSteps; i++)
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = i == stepIndicator.CurrentStep ? stepIndicator.SelectedStepsSize : stepIndicator.UnselectedStepsSize
                };

                stepIndicator.Images[i] = image;
                
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, i);
                grid.Children.Add(image);
            }
            
            // Sources are applied before the Grid becomes Content, so the new images show the
            // current ImageSources from the start.
            SetImages(stepIndicator);

            stepIndicator.Content = grid;
        }

        /// <summary>
        /// Assigns UnselectedStepImage to every step except CurrentStep, which gets
        /// SelectedStepImage. A null source is assigned as is.
        /// </summary>
        private static void SetImages(StepIndicator stepIndicator)
        {
            for (var i = 0; i < stepIndicator.NumberOfSteps; i++)
            {
                if (i != stepIndicator.CurrentStep)
                {
                    stepIndicator.Images[i].Source = stepIndicator.UnselectedStepImage;
                }
                else
                {
                    // Checks CurrentStep against the array length before indexing with it.
                    if (stepIndicator.Images.Length > stepIndicator.CurrentStep)
                    {
                        stepIndicator.Images[stepIndicator.CurrentStep].Source = stepIndicator.SelectedStepImage;
                    }
                }
            }
        }

        private static void SetSpacing(StepIndicator stepIndicator)
        {
            // Before the first RecalcGrid, Content is not a Grid, so the new spacing is picked up
            // only by the next rebuild.
            var grid = stepIndicator.Content as Grid;

            if (grid == null) 
            {
                return;
            }
            
            grid.ColumnSpacing = stepIndicator.StepsSpacing;
        }
    }
}
