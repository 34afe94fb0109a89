/*
 * Shows a character image and animated rings that follow a connection state, plus a speech bubble
 * that pops in and hides itself after five seconds. Setting CharacterType or IsPremium first
 * passes through a coerce callback. UpdateCharacter then picks a transition from the previously
 * shown type and the new one, and swaps the image at once. Ring animations run one at a time:
 * while CurrentCharacterAnimationState is not None, new ones wait in characterChangedActions, and
 * each one that ends by setting the state back to None starts the next. The looping connection
 * pulse never resets the state itself; CancelPendingChanges stops it and releases the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Vpn.Client.Interface.Common;

namespace Velbelor.Client.Interface.Controls
{
    public sealed partial class CharacterControl : UserControl
    {
        /// <summary>
        /// Registered with both a coerce callback, which can reject a new value, and a change
        /// callback, which runs the ring transition and swaps the image.
        /// </summary>
        public static readonly DependencyProperty CharacterTypeProperty = DependencyProperty.Register("CharacterType", typeof(CharacterType), typeof(CharacterControl), new FrameworkPropertyMetadata(CharacterTypeChangedCallback, CoerceCharacterTypeCallback));

        /// <summary>
        /// Changing this only swaps the image. UpdateCharacter runs, but the old and new
        /// CharacterType are equal, and no transition handler has a case for that.
        /// </summary>
        public static readonly DependencyProperty IsPremiumProperty = DependencyProperty.Register("IsPremium", typeof(bool), typeof(CharacterControl), new FrameworkPropertyMetadata(IsPremiumChangedCallback, CoerceIsPremiumCallback));

        /// <summary>
        /// One-shot hide timer for the speech bubble. Its tick stops it before hiding, so it fires
        /// at most once per start.
        /// </summary>
        private readonly DispatcherTimer messageTimer;

        /// <summary>
        /// Written only through CurrentCharacterAnimationState, so that a return to None can start
        /// the next queued animation.
        /// </summary>
        private CharacterAnimationState currentCharacterAnimationState;

        /// <summary>
        /// The type that was shown before the latest change. UpdateCharacter uses it to choose
        /// which transition handler runs, then overwrites it with the current type.
        /// </summary>
        private CharacterType oldCharacterType;

        /// <summary>
        /// FIFO of ring animations waiting for the running one to finish. CancelPendingChanges and
        /// AnimateErrorToDefeat replace it with a filtered copy rather than editing it in place.
        /// </summary>
        private Queue<Action> characterChangedActions;

        public CharacterControl()
        {
            // Created before InitializeComponent so the queue is not null if a property change
            // callback runs while the markup loads.
            characterChangedActions = new Queue<Action>();

            InitializeComponent();

            // This DispatcherTimer constructor starts the timer immediately. It ticks on the
            // control's own Dispatcher, so HideMessage runs on the UI thread.
            messageTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(5000), DispatcherPriority.Normal, delegate
            {
                StopMessageTimer();
                HideMessage();
            }, Dispatcher);

            // Undoes the automatic start of the constructor above, so no hide is scheduled until
            // Say is called.
            StopMessageTimer();
        }

        /// <summary>
        /// Raised when the Connected animation is completed.
        /// </summary>
        public event EventHandler ConnectedAnimationCompleted;

        #region Public Properties

        public CharacterType CharacterType
        {
            get { return (CharacterType)GetValue(CharacterTypeProperty); }
            set { SetValue(CharacterTypeProperty, value); }
        }

        public bool IsPremium
        {
            get { return (bool)GetValue(IsPremiumProperty); }
            set { SetValue(IsPremiumProperty, value); }
        }

        /// <summary>
        /// Going from a non-None state to None with work queued sets None and then runs exactly one
        /// queued action. That action normally sets its own animating state, so the queue drains
        /// one step per finished animation. Setting None when the state is already None does
        /// nothing extra.
        /// </summary>
        private CharacterAnimationState CurrentCharacterAnimationState
        {
            get { return currentCharacterAnimationState; }
            set
            {
                if (currentCharacterAnimationState != value && value == CharacterAnimationState.None)
                {
                    if (characterChangedActions.Any())
                    {
                        // The state must be None before the dequeued action runs. The action then
                        // replaces it with its own animating state, and that value must not be
                        // overwritten afterwards, which is why the method returns here.
                        currentCharacterAnimationState = value;
                        characterChangedActions.Dequeue().Invoke();
                        return;
                    }
                }

                currentCharacterAnimationState = value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Returning DependencyProperty.UnsetValue makes WPF reject the new value and keep the
        /// current one, so the change callback does not run.
        /// </summary>
        private static object CoerceCharacterTypeCallback(DependencyObject target, object value)
        {
            CharacterControl control = (CharacterControl)target;
            CharacterType characterType = (CharacterType)value;

            if (control.CharacterType == characterType)
            {
                return DependencyProperty.UnsetValue;
            }

            // Once the character shows Error, a request to show Disconnected is dropped. The error
            // stays visible until some other type is set.
            if (control.CharacterType == CharacterType.Error && characterType == CharacterType.Disconnected)
            {
                return DependencyProperty.UnsetValue;
            }

            return value;
        }

        private static void CharacterTypeChangedCallback(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            CharacterControl me = (CharacterControl)target;
            me.UpdateCharacter();
        }

        /// <summary>
        /// A value equal to the current one is rejected in the same way as for CharacterType, so no
        /// image update follows.
        /// </summary>
        private static object CoerceIsPremiumCallback(DependencyObject target, object value)
        {
            CharacterControl control = (CharacterControl)target;
            bool isPremium = (bool)value;

            if (isPremium == control.IsPremium)
            {
                return DependencyProperty.UnsetValue;
            }

            return isPremium;
        }

        private static void IsPremiumChangedCallback(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            CharacterControl me = (CharacterControl)target;
            me.UpdateCharacter();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the message in the bubble and restarts the timer that hides it.
        /// </summary>
        /// <param name="message"></param>
        public void Say(string message)
        {
            // Repeating the message that is already on screen only restarts the five-second
            // countdown and does not replay the pop-in. The same text after the bubble has hidden,
            // where the timer is stopped, is shown again in full.
            if (MessageText.Text == message && messageTimer.IsEnabled)
            {
                StopMessageTimer();
                StartMessageTimer();
                return;
            }

            MessageText.Text = message;
            // Plays the scale-up from 0 every time new text arrives, even if the bubble is already
            // visible.
            AnimateMessage(0, 1);

            StartMessageTimer();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scales MessageContainer between from and to over 500 ms, with a bounce ease that has
        /// zero bounces. ScaleX and ScaleY get separate animation instances with the same settings.
        /// The RenderTransform must expose ScaleTransform's ScaleX and ScaleY for these calls to
        /// apply.
        /// </summary>
        private void AnimateMessage(double from, double to)
        {
            var animation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Bounces = 0,
                    Bounciness = 9
                },
            };

            var animation1 = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(500)))
            {
                EasingFunction = new BounceEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Bounces = 0,
                    Bounciness = 9
                },
            };

            MessageContainer.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation1);
            MessageContainer.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }

        private void StartMessageTimer()
        {
            messageTimer.Start();
        }

        private void StopMessageTimer()
        {
            messageTimer.Stop();
        }

        /// <summary>
        /// Scales the bubble from 1 down to 0. The text is left in place, which is what lets Say
        /// detect a repeated message.
        /// </summary>
        private void HideMessage()
        {
            AnimateMessage(1, 0);
        }

        /// <summary>
        /// Runs the change now if no ring animation is active, and otherwise queues it. A queued
        /// change starts when the CurrentCharacterAnimationState setter sees the running animation
        /// return to None.
        /// </summary>
        private void QueueCharacterChange(Action changeAction)
        {
            if (CurrentCharacterAnimationState == CharacterAnimationState.None)
            {
                changeAction.Invoke();
            }
            else
            {
                characterChangedActions.Enqueue(changeAction);
            }
        }

        /// <summary>
        /// Builds a resource key from "Image", a name for the current type and an optional
        /// "Premium" suffix. For example, Error with IsPremium true gives "ImageErrorSmallPremium",
        /// and Disconnected without premium gives "ImageDefeatSmall". A type outside the four
        /// mapped values makes the dictionary lookup throw KeyNotFoundException. A missing resource
        /// makes FindResource throw.
        /// </summary>
        private ImageSource HandlePremiumVariant()
        {
            var sizing = new Dictionary<CharacterType, string>
            {
                { CharacterType.Connected, "ConnectedSmall" },
                { CharacterType.Connecting, "ConnectingSmall" },
                { CharacterType.Error, "ErrorSmall" },
                { CharacterType.Disconnected, "DefeatSmall" }
            };

            var key = new StringBuilder("Image");
            key.Append(sizing[CharacterType]);

            if (IsPremium)
            {
                key.Append("Premium");
            }

            return (ImageSource)FindResource(key.ToString());
        }

        /// <summary>
        /// The image changes right away, while the matching ring animation may still be waiting in
        /// the queue. If the previous type matches no case, no ring transition runs and only the
        /// image is swapped.
        /// </summary>
        private void UpdateCharacter()
        {
            switch (oldCharacterType)
            {
                case CharacterType.Disconnected:
                {
                    OnDisconnectedToOther();
                    break;
                }
                case CharacterType.Connected:
                {
                    OnConnectedToOther();
                    break;
                }
                case CharacterType.Connecting:
                {
                    OnConnectingToOther();
                    break;
                }
                case CharacterType.Error:
                {
                    OnErrorToOther();
                    break;
                }
            }

            // Must be stored before the next change arrives, because that change compares against
            // this value to choose its transition.
            oldCharacterType = CharacterType;

            CharacterImage.Source = HandlePremiumVariant();
        }

        /// <summary>
        /// Leaving Disconnected: Connected grows the blue rings, Error grows red rings, and
        /// Connecting starts the looping pulse. Any other target does nothing.
        /// </summary>
        private void OnDisconnectedToOther()
        {
            switch (CharacterType)
            {
                case CharacterType.Connected:
                {
                    QueueCharacterChange(AnimateDisconnectedToConnected);
                    break;
                }

                case CharacterType.Error:
                {
                    QueueCharacterChange(AnimateDisconnectedToError);
                    break;
                }

                case CharacterType.Connecting:
                {
                    QueueCharacterChange(EllipseAnimation);
                    break;
                }
            }
        }

        /// <summary>
        /// Leaving Connected: Connecting queues a shrink and then the pulse. If nothing is
        /// animating, the shrink starts at once and the pulse waits until the shrink's outer ring
        /// completes. Error reuses the grow-from-zero animation with red colours.
        /// </summary>
        private void OnConnectedToOther()
        {
            switch (CharacterType)
            {
                case CharacterType.Connecting:
                {
                    QueueCharacterChange(AnimateConnectedToDisconnected);
                    QueueCharacterChange(EllipseAnimation);
                    break;
                }

                case CharacterType.Disconnected:
                {
                    QueueCharacterChange(AnimateConnectedToDisconnected);
                    break;
                }

                case CharacterType.Error:
                {
                    QueueCharacterChange(AnimateDisconnectedToError);
                    break;
                }
            }
        }

        /// <summary>
        /// Only Error to Connecting animates: it shrinks the red rings and then starts the pulse.
        /// Error to Disconnected never reaches this point because coercion rejects it.
        /// </summary>
        private void OnErrorToOther()
        {
            if (CharacterType == CharacterType.Connecting)
            {
                QueueCharacterChange(AnimateErrorToDefeat);
                QueueCharacterChange(EllipseAnimation);
            }
        }

        /// <summary>
        /// Each target first cancels the pulse, so that a following QueueCharacterChange sees the
        /// None state and starts immediately.
        /// </summary>
        private void OnConnectingToOther()
        {
            switch (CharacterType)
            {
                case CharacterType.Connected:
                {
                    CancelPendingChanges();
                    QueueCharacterChange(AnimateDisconnectedToConnected);
                    break;
                }

                case CharacterType.Disconnected:
                {
                    CancelPendingChanges();
                    break;
                }

                case CharacterType.Error:
                {
                    CancelPendingChanges();
                    QueueCharacterChange(AnimateDisconnectedToError);
                    break;
                }
            }
        }

        /// <summary>
        /// If the pulse is still waiting in the queue, it is removed and whatever animation is
        /// running is left alone. Otherwise the pulse is assumed to be running: its animations are
        /// cleared and the state is set to None. Example: Connected, then Connecting, then
        /// Connected. The shrink runs and the pulse is queued. The second change removes the pulse,
        /// and the grow animation is queued behind the shrink.
        /// </summary>
        private void CancelPendingChanges()
        {
            if (characterChangedActions.Contains(EllipseAnimation))
            {
                // Delegate equality compares target and method, so a new Action built from
                // EllipseAnimation matches every queued copy. The copy keeps the remaining actions
                // in their original order.
                characterChangedActions = new Queue<Action>(characterChangedActions.Where(x => x != new Action(EllipseAnimation)));
            }
            else
            {
                // Passing null removes the running animation, and Width and Height fall back to
                // their base values.
                LoadingEllipse.BeginAnimation(WidthProperty, null);
                LoadingEllipse.BeginAnimation(HeightProperty, null);

                MainEllipse.BeginAnimation(WidthProperty, null);
                MainEllipse.BeginAnimation(HeightProperty, null);

                // Goes through the property setter, so an action still queued starts now.
                CurrentCharacterAnimationState = CharacterAnimationState.None;
            }
        }

        /// <summary>
        /// Grows the three Connected rings from zero at the same moment. They finish at 400 ms
        /// (inner), 800 ms (main) and 1200 ms (outer). The state stays AnimatingToConnect until the
        /// outer ring finishes.
        /// </summary>
        private void AnimateDisconnectedToConnected()
        {
            CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToConnect;

            this.ConnectedOuterEllipse.Fill = new SolidColorBrush(Color.FromRgb(0, 90, 255));
            this.ConnectedMainEllipse.Fill = new SolidColorBrush(Color.FromRgb(64, 131, 255));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(91, 148, 255));
            
            this.ConnectedLoadingEllipse.Fill = new SolidColorBrush(Color.FromRgb(110, 160, 253));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(131, 175, 255));
            

            // The same instance is applied to both Width and Height, so each ring stays circular.
            // The targets are 247, 216.69 and 184.13 (180.13 + 4).
            DoubleAnimation outerBlueEllipseAnimation = new DoubleAnimation(0, 247d,
                new Duration(TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation mainEllipseAnimation = new DoubleAnimation(0, 216.69,
                new Duration(TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation loadingEllipseAnimation = new DoubleAnimation(0, 180.13 + 4,
                new Duration(TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            // The outer ellipse runs longest (1200 ms against 800 and 400), so its completion
            // marks the end of the whole transition. The event is raised with a null sender.
            // Width and height each get their own clock, so Completed is raised twice. Only the
            // first one is handled.
            bool connectedCompleted = false;
            outerBlueEllipseAnimation.Completed += delegate
            {
                if (connectedCompleted)
                {
                    return;
                }

                connectedCompleted = true;
                CurrentCharacterAnimationState = CharacterAnimationState.None;
                ConnectedAnimationCompleted?.Invoke(null, new EventArgs());
            };
            this.ConnectedOuterEllipse.BeginAnimation(WidthProperty, outerBlueEllipseAnimation);
            this.ConnectedOuterEllipse.BeginAnimation(HeightProperty, outerBlueEllipseAnimation);

            this.ConnectedMainEllipse.BeginAnimation(WidthProperty, mainEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(HeightProperty, mainEllipseAnimation);

            this.ConnectedLoadingEllipse.BeginAnimation(WidthProperty, loadingEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(HeightProperty, loadingEllipseAnimation);
        }

        /// <summary>
        /// Shrinks the rings in reverse, staggered so they all reach zero together. The outer ring
        /// runs from 0 to 1200 ms, the main ring from 400 to 1200 ms and the inner ring from 800 to
        /// 1200 ms.
        /// </summary>
        private void AnimateConnectedToDisconnected()
        {
            CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToDisconnect;

            DoubleAnimation outerBlueEllipseAnimation = new DoubleAnimation(247, 0d,
                new Duration(TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation mainEllipseAnimation = new DoubleAnimation(216.69, 0d,
                new Duration(TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            DoubleAnimation loadingEllipseAnimation = new DoubleAnimation(180.13 + 4, 0d,
                new Duration(TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseIn
                }
            };

            // The outer ring ends last, so its completion returns the state to None and lets a
            // queued action such as the pulse start.
            outerBlueEllipseAnimation.Completed += delegate {
                CurrentCharacterAnimationState = CharacterAnimationState.None;
            };
            this.ConnectedOuterEllipse.BeginAnimation(WidthProperty, outerBlueEllipseAnimation);
            this.ConnectedOuterEllipse.BeginAnimation(HeightProperty, outerBlueEllipseAnimation);

            // Both delayed steps keep their own reference to the animation objects created above
            // and run even if the state has changed in the meantime.
            ExecuteDelayedAction(delegate
            {
                this.ConnectedMainEllipse.BeginAnimation(WidthProperty, mainEllipseAnimation);
                this.ConnectedMainEllipse.BeginAnimation(HeightProperty, mainEllipseAnimation);
            }, 400);

            ExecuteDelayedAction(delegate
            {
                this.ConnectedLoadingEllipse.BeginAnimation(WidthProperty, loadingEllipseAnimation);
                this.ConnectedLoadingEllipse.BeginAnimation(HeightProperty, loadingEllipseAnimation);
            }, 800);
        }

        /// <summary>
        /// Fire-and-forget delay. When started on the UI thread, the await resumes on the
        /// dispatcher's synchronization context, so the action can touch WPF elements.
        /// </summary>
        private static async void ExecuteDelayedAction(Action action, int milliseconds)
        {
            await Task.Delay(milliseconds);
            action();
        }

        /// <summary>
        /// Recolours the Connected rings red and grows them with the same sizes and timings as the
        /// connect transition. Here the outer ring's completion only resets the state and raises no
        /// event.
        /// </summary>
        private void AnimateDisconnectedToError()
        {
            CurrentCharacterAnimationState = CharacterAnimationState.AnimatingToError;

            this.ConnectedOuterEllipse.Fill = new SolidColorBrush(Color.FromRgb(255, 94, 94));
            this.ConnectedMainEllipse.Fill = new SolidColorBrush(Color.FromRgb(255, 134, 134));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(255, 150, 150));

            this.ConnectedLoadingEllipse.Fill = new SolidColorBrush(Color.FromRgb(247, 158, 158));
            this.ConnectedMainEllipse.Stroke = new SolidColorBrush(Color.FromRgb(255, 172, 172));

            DoubleAnimation outerBlueEllipseAnimation = new DoubleAnimation(0, 247d,
                new Duration(TimeSpan.FromMilliseconds(1200)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation mainEllipseAnimation = new DoubleAnimation(0, 216.69,
                new Duration(TimeSpan.FromMilliseconds(800)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            DoubleAnimation loadingEllipseAnimation = new DoubleAnimation(0, 180.13 + 4,
                new Duration(TimeSpan.FromMilliseconds(400)))
            {
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            outerBlueEllipseAnimation.Completed += delegate
            {
                CurrentCharacterAnimationState = CharacterAnimationState.None;
            };
            this.ConnectedOuterEllipse.BeginAnimation(WidthProperty, outerBlueEllipseAnimation);
            this.ConnectedOuterEllipse.BeginAnimation(HeightProperty, outerBlueEllipseAnimation);

            this.ConnectedMainEllipse.BeginAnimation(WidthProperty, mainEllipseAnimation);
            this.ConnectedMainEllipse.BeginAnimation(HeightProperty, mainEllipseAnimation);

            this.ConnectedLoadingEllipse.BeginAnimation(WidthProperty, loadingEllipseAnimation);
            this.ConnectedLoadingEllipse.BeginAnimation(HeightProperty, loadingEllipseAnimation);
        }

        /// <summary>
        /// Starts an endless, auto-reversing elastic pulse on LoadingEllipse and MainEllipse.
        /// Because it has no Completed handler, the state stays AnimatingConnection, and everything
        /// queued behind it waits until CancelPendingChanges clears it.
        /// </summary>
        private void EllipseAnimation()
        {
            CurrentCharacterAnimationState = CharacterAnimationState.AnimatingConnection;

            // Each cycle goes from 211.69 down to 184.13 in 2500 ms and then back, so one full
            // cycle lasts 5000 ms. The main ring does the same between 240 and 216.69 with fewer
            // oscillations.
            DoubleAnimation loadingEllipseAnimation = new DoubleAnimation(211.69, 180.13 + 4, new Duration(TimeSpan.FromMilliseconds(2500)))
            {
                RepeatBehavior = RepeatBehavior.Forever, 
                AutoReverse = true,
                EasingFunction = new ElasticEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Oscillations = 5,
                }
            };

            this.LoadingEllipse.BeginAnimation(WidthProperty, loadingEllipseAnimation);
            this.LoadingEllipse.BeginAnimation(HeightProperty, loadingEllipseAnimation);

            DoubleAnimation mainEllipseAnimation = new DoubleAnimation(240, 216.69, new Duration(TimeSpan.FromMilliseconds(2500))) 
            {
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = true,
                EasingFunction = new ElasticEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Oscillations = 3,
                }
            };

            this.MainEllipse.BeginAnimation(WidthProperty, mainEllipseAnimation);
            this.MainEllipse.BeginAnimation(HeightProperty, mainEllipseAnimation);

        }

        /// <summary>
        /// Dismisses the red error rings before the pulse starts. If the red grow is still waiting
        /// in the queue, it is removed instead, so the rings never appear and no shrink plays.
        /// </summary>
        private void AnimateErrorToDefeat()
        {
            // This branch leaves the animation state unchanged.
            if (characterChangedActions.Contains(AnimateDisconnectedToError))
            {
                characterChangedActions = new Queue<Action>(characterChangedActions.Where(x => x != new Action(AnimateDisconnectedToError)));
            }
            else
            {
                // From here on, this matches the shrink in AnimateConnectedToDisconnected, using
                // the same 400 ms and 800 ms staggers so all three rings close together at 1200
                // ms.
                CurrentCharacterAnimationState = CharacterAnimationState.DismissingError;

                DoubleAnimation outerBlueEllipseAnimation = new DoubleAnimation(247d, 0d,
                    new Duration(TimeSpan.FromMilliseconds(1200)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseIn
                    }
                };

                DoubleAnimation mainEllipseAnimation = new DoubleAnimation(216.69, 0d,
                    new Duration(TimeSpan.FromMilliseconds(800)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseIn
                    }
                };

                DoubleAnimation loadingEllipseAnimation = new DoubleAnimation(180.13 + 4, 0d,
                    new Duration(TimeSpan.FromMilliseconds(400)))
                {
                    EasingFunction = new CircleEase
                    {
                        EasingMode = EasingMode.EaseIn
                    }
                };

                // Returning to None here is what starts the EllipseAnimation that OnErrorToOther
                // queued after this dismissal.
                outerBlueEllipseAnimation.Completed += delegate
                {
                    CurrentCharacterAnimationState = CharacterAnimationState.None;
                };
                this.ConnectedOuterEllipse.BeginAnimation(WidthProperty, outerBlueEllipseAnimation);
                this.ConnectedOuterEllipse.BeginAnimation(HeightProperty, outerBlueEllipseAnimation);

                ExecuteDelayedAction(delegate
                {
                    this.ConnectedMainEllipse.BeginAnimation(WidthProperty, mainEllipseAnimation);
                    this.ConnectedMainEllipse.BeginAnimation(HeightProperty, mainEllipseAnimation);
                }, 400);

                ExecuteDelayedAction(delegate
                {
                    this.ConnectedLoadingEllipse.BeginAnimation(WidthProperty, loadingEllipseAnimation);
                    this.ConnectedLoadingEllipse.BeginAnimation(HeightProperty, loadingEllipseAnimation);
                }, 800);
            }
        }

        #endregion
    }
}
