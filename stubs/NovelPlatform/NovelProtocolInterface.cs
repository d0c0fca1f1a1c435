// Stand-in for the platform's NovelProtocolInterface: the interfaces through which the host
// drives an activity and its display widget.
namespace NovelProtocolInterface
{
    public interface INovelActivity
    {
        string ActivityName { get; }

        INovelActivityDisplayWidget ActivityDisplayWidget { get; }

        int Init();

        void Uninit();
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }

        string Title { get; set; }

        void Show(bool bShow);

        void UpdatePanel(string updateContent = "");
    }
}
