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
