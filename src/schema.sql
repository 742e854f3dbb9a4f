-- The program's database, made when the file named in App.config is new.
Create Table Subject (
    SubjectID GUID Primary Key,
    SubjectNbr TEXT Not Null Unique,
    SubjDescr TEXT,
    GroupID GUID,               -- the group subject that this child subject belongs to
    NoOfQuestions INTEGER Default 0,
    NoOfAnswers INTEGER Default 4,
    From1 INTEGER Default 0,    -- optional section 1: first question and count
    NoQuest1 INTEGER Default 0,
    From2 INTEGER Default 0,    -- optional section 2
    NoQuest2 INTEGER Default 0,
    MarkOpt INTEGER Default 0,
    Minus NUMERIC Default 0,
    AnswerOption BOOLEAN,       -- mark through the standard key and the shuffle formulas
    SkipSwap BOOLEAN,           -- one key for every version code
    RoundMode INTEGER Default 2,
    MinPoint NUMERIC Default 0,
    MaxPoint NUMERIC Default 10,
    quidiem TEXT                -- JSON rows {"Diem":percent,"Quidoi":mark}
);
Create Table dethi (mamon TEXT, made TEXT, Primary Key (mamon, made));
Create Table dapan (mamon TEXT, made TEXT, cauhoi INTEGER, dapan TEXT, diem NUMERIC, diemtru NUMERIC);
Create Table hoanvi (mamon TEXT, made TEXT, cauhoi INTEGER, cautron INTEGER,
    troncl1 TEXT, troncl2 TEXT, troncl3 TEXT, troncl4 TEXT, troncl5 TEXT);
Create Table ____ExportDethi (mamon TEXT, made TEXT);
Create Table ____ExportDapan (mamon TEXT, cauhoi INTEGER, dapan TEXT);
Create Table ____ExportHoanvi (mamon TEXT, made TEXT, cauhoi INTEGER, cautron INTEGER,
    troncl1 TEXT, troncl2 TEXT, troncl3 TEXT, troncl4 TEXT, troncl5 TEXT);
Create Table baithi (mamon TEXT, mautin INTEGER, made TEXT, traloi TEXT, traloi0 TEXT,
    diem NUMERIC, diemtotal NUMERIC, ketqua INTEGER, xoa INTEGER, Primary Key (mamon, mautin));
Create View vBaithi As Select * From baithi;
-- The question bank. Question texts and answers are text; a group's content may be UTF-8 bytes.
Create Table Question (
    QuestionID GUID Primary Key,
    SubjectID GUID,
    ParentID GUID,              -- the question that this child question belongs to
    QuestionNbr TEXT,
    Question TEXT,              -- a parent's text holds [<i>] tokens, a child's its (<n>) place
    ChildYN BOOLEAN, ChildOrderNo INTEGER, ChildSwapYN BOOLEAN, NoOfChildren INTEGER Default 0,
    SkipAnswersYN BOOLEAN, NoOfAnswers INTEGER Default 4, MaxAnswerLen INTEGER Default 100, TheAnswer INTEGER,
    Answer1 TEXT, Answer2 TEXT, Answer3 TEXT, Answer4 TEXT, Answer5 TEXT,
    Answer1SwapYN BOOLEAN, Answer2SwapYN BOOLEAN, Answer3SwapYN BOOLEAN, Answer4SwapYN BOOLEAN, Answer5SwapYN BOOLEAN,
    f_phanban INTEGER, DiffLvlSubjective NUMERIC, DistincLvlSubjective NUMERIC,
    DiffLvlAvgStat NUMERIC, DistincLvlAvgStat NUMERIC, TotalStatSample INTEGER,
    AuthorName TEXT, InputDate DATETIME, ApprovedBy TEXT, ApprovedDate DATETIME, LockedDate DATETIME,
    LUpdateName TEXT, LUpdateDate DATETIME, ActiveSetBy TEXT, ActiveSetDate DATETIME
);
Create View vQuestionInfo As Select q.*, s.SubjDescr From Question q Left Join Subject s On s.SubjectID=q.SubjectID;
-- A paper (PaperID is the subject's SubjectID): its groups and its questions in order, with a1 to a5 the
-- source answer shown at each position; the view's TheAnswer is the position that shows the right answer.
Create Table SamplePaperGroup (PaperID GUID, GroupNo INTEGER, Content BLOB);
Create Table SamplePaperContent (PaperID GUID, QuestionID GUID, OrderNo INTEGER, GroupNo INTEGER,
    a1 INTEGER, a2 INTEGER, a3 INTEGER, a4 INTEGER, a5 INTEGER);
Create View vSamplePaperContent As Select p.PaperID, p.OrderNo, p.GroupNo, p.a1, p.a2, p.a3, p.a4, p.a5,
    Case q.TheAnswer When p.a1 Then 1 When p.a2 Then 2 When p.a3 Then 3 When p.a4 Then 4 When p.a5 Then 5 Else q.TheAnswer End As TheAnswer, q.*
    From SamplePaperContent p Inner Join Question q On q.QuestionID=p.QuestionID;
