using System.Windows;
using System.Windows.Controls;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// The teachers of the user's classes. Choosing one chooses the class; a message to the teacher
    /// is about the record of the result page it was called from.
    /// </summary>
    public partial class PageRelationTeacherList : Page
    {
        private PageSimResult _resultPage;
        private bool _lockClass;

        public PageRelationTeacherList()
        {
            InitializeComponent();
            Loaded += PageRelationTeacherList_Loaded;
        }

        /// <summary>
        /// True shows the teacher list alone, false the message form under it.
        /// </summary>
        public bool Show
        {
            set { panelMessage.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        public void ClearExam()
        {
            _resultPage = null;
            txtExam.Text = string.Empty;
            txtMessage.Clear();
        }

        /// <summary>
        /// lockClass: sending the message locks the papers of the whole class.
        /// </summary>
        public void CallTeacher(PageSimResult resultPage, bool lockClass = false)
        {
            _resultPage = resultPage;
            _lockClass = lockClass;
            QuickReturn.AddSite(EnumCommPages.PageExamResult.ToString(), resultPage);
            txtExam.Text = GlobalVar.CurrentRecord.ShowPaperName;
        }

        private void PageRelationTeacherList_Loaded(object sender, RoutedEventArgs e)
        {
            QuickReturn.AddSite(GetType().Name, this);
            lstTeacher.ItemsSource = UserRequest.GetTeacherList();
        }

        private void LstTeacher_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Teacher teacher = lstTeacher.SelectedItem as Teacher;
            if (teacher != null)
            {
                GlobalVar.MyTeacher = teacher;
                GlobalVar.ClassId = teacher.ClassId;
            }
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVar.ClassId.IsNullOrWhiteSpace())
            {
                new MyMessageBox("请先选择班级！", "提示") { Owner = Window.GetWindow(this) }.ShowDialog();
                return;
            }
            RecordCenter record = GlobalVar.CurrentRecord;
            string report = _resultPage != null && _resultPage.CallCurrTearch ? record.ShowPaperName + " " + record.ExamCode : string.Empty;
            if (UserRequest.CallTeacher(GlobalVar.MyTeacher.TeacherID, GlobalVar.ClassId, txtMessage.Text, record.ExamId, record.SessionCode, report))
            {
                if (_lockClass)
                    UserRequest.LockResultClass(record.UserCode, record.ExamId, record.SessionCode, 0, 1, 1);
                txtMessage.Clear();
                new MyMessageBox("留言已发送！", "提示") { Owner = Window.GetWindow(this) }.ShowDialog();
            }
        }
    }
}
