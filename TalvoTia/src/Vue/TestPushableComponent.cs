/*
 * A minimal pushable component that shows a TestPushablePresenter and, on back, pops itself and
 * completes the caller's task with true.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using TalvoTia.Ux;
using VueSharp;

namespace TalvoTia.Vue
{
  public class TestPushableComponent : PushableComponent<bool, bool>
  {
    VueSharp.Router Router { get; }

    public TestPushableComponent(VueSharp.Router router)
    {
      this.Router = router;
    }

    public override async void OnBackTapped()
    {
      await this.Router.PopComponent<TestPushableComponent>(animated: true);
      this.CompletionSource?.TrySetResult(true);
    }

    protected override Task Configure(bool state)
    {
      return base.Configure(state);
    }

    protected override Presenter CreatePresenter()
    {
      return new TestPushablePresenter();
    }

    protected override Task Initialize(bool state)
    {
      return Task.CompletedTask;
    }

    protected override Task PresentInternal()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Event-handler-shaped wrapper that sends a back button tap to OnBackTapped.
    /// </summary>
    void BackButtonTapped(object sender, EventArgs e)
    {
      this.OnBackTapped();
    }

    public override void PushedAgain()
    {

    }
  }
}
