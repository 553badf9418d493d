-- The app's database as SQL text. The build runs it through the sqlite3 CLI to make tree.db
-- beside each built program (StreamingAssets/StreamingAssets.targets).
--
-- Device values are a sign and four digits ('+0100', '-0005', zero '+0000'). IDs in data1, data2
-- and data3 are templates: pattern IDs use pattern 0 and input A ('p0Aa'), input IDs input 1
-- ('i1Fa'); the app rewrites them for patterns 1-8, inputs A-D and inputs 1-4.

-- Option trees: group rows (Parent 'root', Type NULL, ID longer than 4 characters, not
-- selectable) over leaf rows (a 4-character template ID and a Type).
CREATE TABLE data1 (
    ID TEXT,
    Title TEXT,
    Type TEXT,
    Category TEXT,
    Parent TEXT
);

-- Choices (value set: array is the device value, '00000' for zero) or numeric lists.
CREATE TABLE data2 (
    id TEXT,
    sel TEXT,
    array TEXT,
    value TEXT,
    startv TEXT,
    start TEXT,
    "end" TEXT,
    endv TEXT,
    unit TEXT
);

-- Numeric ranges: display startv-endv with step intervalv and unit, device start-end.
CREATE TABLE data3 (
    id TEXT,
    type TEXT,
    unit TEXT,
    startv TEXT,
    endv TEXT,
    intervalv TEXT,
    start TEXT,
    "end" TEXT
);

-- Default value of every ID the app holds (pattern, input and output IDs).
CREATE TABLE defaultValue (
    id TEXT PRIMARY KEY,
    value TEXT
);

-- The device's memory lines as read back from it, keyed by address.
CREATE TABLE directMemory (
    id TEXT PRIMARY KEY,
    value TEXT
);

CREATE TABLE userConfig (
    name TEXT PRIMARY KEY,
    value TEXT
);

-- type 0 sent, 1 received; timestamp in seconds.
CREATE TABLE log (
    type INTEGER,
    timestamp INTEGER,
    message TEXT
);

CREATE TABLE sequenceData (
    id INTEGER PRIMARY KEY,
    title TEXT DEFAULT 'シーケンス',
    scheduleType INTEGER DEFAULT 0,
    beginDate TEXT DEFAULT '0000/00/00',
    endDate TEXT DEFAULT '0000/00/00',
    dayOfWeek TEXT DEFAULT '0000000',
    beginTime TEXT DEFAULT '00:00:00',
    endTime TEXT DEFAULT '00:00:00',
    repeat INTEGER DEFAULT 0,
    isActive INTEGER DEFAULT 0
);

CREATE TABLE patternData (
    sequenceID INTEGER,
    sequenceOrder INTEGER,
    patternNumber INTEGER,
    duration TEXT
);

-- Trees ------------------------------------------------------------------------------------

INSERT INTO data1 (ID, Title, Type, Category, Parent) VALUES
    ('g1layout', '配置', NULL, 'pattern', 'root'),
    ('p0Aa', 'サイズ', '数値', 'pattern', 'g1layout'),
    ('p0Ab', '水平位置', '数値', 'pattern', 'g1layout'),
    ('p0Ac', '垂直位置', '数値', 'pattern', 'g1layout'),
    ('p0Az', 'アスペクト比', '比率', 'pattern', 'g1layout'),
    ('p0Ay', '優先順位', '選択', 'pattern', 'g1layout'),
    ('g2trimming', 'トリミング', NULL, 'pattern', 'root'),
    ('p0Ad', '左', '数値', 'pattern', 'g2trimming'),
    ('p0Ae', '右', '数値', 'pattern', 'g2trimming'),
    ('p0Af', '上', '数値', 'pattern', 'g2trimming'),
    ('p0Ag', '下', '数値', 'pattern', 'g2trimming'),
    ('g3border', '枠', NULL, 'pattern', 'root'),
    ('p0Ah', '枠の太さ', '数値', 'pattern', 'g3border'),
    ('p0Ai', '枠の色', '選択', 'pattern', 'g3border'),
    ('g4title', 'タイトル', NULL, 'pattern', 'root'),
    ('p0Aj', 'タイトル表示', '選択', 'pattern', 'g4title'),
    ('p0Ak', 'タイトルサイズ', '数値', 'pattern', 'g4title'),
    ('p0Al', 'タイトル水平位置', '数値', 'pattern', 'g4title'),
    ('p0Am', 'タイトル垂直位置', '数値', 'pattern', 'g4title'),
    ('p0An', '文字色', '選択', 'pattern', 'g4title'),
    ('p0Ao', 'タイトル背景色', '選択', 'pattern', 'g4title'),
    ('g5sound', '音声表示', NULL, 'pattern', 'root'),
    ('p0Ar', '音声表示', '選択', 'pattern', 'g5sound'),
    ('p0As', '音声表示サイズ', '数値', 'pattern', 'g5sound'),
    ('p0At', '音声表示水平位置', '数値', 'pattern', 'g5sound'),
    ('p0Au', '音声表示垂直位置', '数値', 'pattern', 'g5sound'),
    ('p0Av', '音声表示間隔', '数値', 'pattern', 'g5sound'),

    ('g1picture', '映像', NULL, 'input', 'root'),
    ('i1Cd', 'アスペクト比', '比率', 'input', 'g1picture'),
    ('g2title', 'タイトル・音声', NULL, 'input', 'root'),
    ('i1Fc', '入力タイトル', '文字', 'input', 'g2title'),
    ('i1Fa', '音量', '数値', 'input', 'g2title'),

    ('g1screen', '画面', NULL, 'output', 'root'),
    ('o0Ba', '背景色', '選択', 'output', 'g1screen');

-- Numeric ranges ---------------------------------------------------------------------------
-- How the app uses each device value (ControlTarget): a window is (1 + a/1000) of the screen
-- width wide; b, c its centre from the screen centre in thousandths (c down); d, f trim the
-- left and top, e, g (negative) the right and bottom, in thousandths; h the border in
-- thousandths of the screen width; title scale 1 + k/50, title offset l/200, m/200 of the
-- window; sound bar height 0.5 + s/50 of the window, offset t/200, u/200, distance v/200.
-- i1Fa: the input's level 0-10 (its option item is built by the app; this row scales it).

INSERT INTO data3 (id, type, unit, startv, endv, intervalv, start, "end") VALUES
    ('p0Aa', '数値', '%', '0', '200', '0.1', '-1000', '1000'),
    ('p0Ab', '数値', '%', '-100', '100', '0.1', '-1000', '1000'),
    ('p0Ac', '数値', '%', '-100', '100', '0.1', '-1000', '1000'),
    ('p0Ad', '数値', '%', '0', '50', '0.1', '0', '500'),
    ('p0Ae', '数値', '%', '-50', '0', '0.1', '-500', '0'),
    ('p0Af', '数値', '%', '0', '50', '0.1', '0', '500'),
    ('p0Ag', '数値', '%', '-50', '0', '0.1', '-500', '0'),
    ('p0Ah', '数値', '%', '0', '5', '0.1', '0', '50'),
    ('p0Ak', '数値', '%', '-50', '200', '2', '-25', '100'),
    ('p0Al', '数値', '%', '-50', '50', '0.5', '-100', '100'),
    ('p0Am', '数値', '%', '-50', '50', '0.5', '-100', '100'),
    ('p0As', '数値', '%', '-50', '50', '2', '-25', '25'),
    ('p0At', '数値', '%', '-50', '50', '0.5', '-100', '100'),
    ('p0Au', '数値', '%', '-50', '50', '0.5', '-100', '100'),
    ('p0Av', '数値', '%', '0', '100', '0.5', '0', '200'),
    ('i1Fa', '数値', '', '0', '10', '0.1', '0', '100');

-- Choices ----------------------------------------------------------------------------------

INSERT INTO data2 (id, sel, array, value) VALUES
    ('p0Aj', '0', '00000', '表示しない'),
    ('p0Aj', '1', '+0001', '表示する'),
    ('p0Ar', '0', '00000', '表示しない'),
    ('p0Ar', '1', '+0001', '表示する'),
    ('p0Ay', '0', '00000', '1（最前面）'),
    ('p0Ay', '1', '+0001', '2'),
    ('p0Ay', '2', '+0002', '3'),
    ('p0Ay', '3', '+0003', '4（最背面）');

-- Colours 0-23 as HevData.ToColor reads them (0 is the field's own default colour).
WITH colour (n, name) AS (VALUES
    (0, '標準'), (1, '黄'), (2, 'シアン'), (3, '緑'), (4, 'マゼンタ'), (5, '赤'), (6, '青'),
    (7, 'オリーブ'), (8, '青緑'), (9, '深緑'), (10, '紫'), (11, 'えんじ'), (12, '紺'),
    (13, '白'), (14, '灰 90%'), (15, '灰 80%'), (16, '灰 70%'), (17, '灰 60%'), (18, '灰 50%'),
    (19, '灰 40%'), (20, '灰 30%'), (21, '灰 20%'), (22, '灰 10%'), (23, '黒')),
field (id) AS (VALUES ('p0Ai'), ('p0An'), ('p0Ao'), ('o0Ba'))
INSERT INTO data2 (id, sel, array, value)
SELECT field.id, n, CASE WHEN n = 0 THEN '00000' ELSE printf('+%04d', n) END, name
FROM field, colour;

-- Defaults ---------------------------------------------------------------------------------
-- One default per pattern template and input A-D (four windows in the screen's quarters,
-- half the screen wide), copied to patterns 1-8.

WITH pattern (n) AS (VALUES (1), (2), (3), (4), (5), (6), (7), (8)),
input (k, letter) AS (VALUES (0, 'A'), (1, 'B'), (2, 'C'), (3, 'D')),
template (id, inA, inB, inC, inD) AS (VALUES
    ('p0Aa', '-0500', '-0500', '-0500', '-0500'),
    ('p0Ab', '-0250', '+0250', '-0250', '+0250'),
    ('p0Ac', '-0250', '-0250', '+0250', '+0250'),
    ('p0Ad', '+0000', '+0000', '+0000', '+0000'),
    ('p0Ae', '+0000', '+0000', '+0000', '+0000'),
    ('p0Af', '+0000', '+0000', '+0000', '+0000'),
    ('p0Ag', '+0000', '+0000', '+0000', '+0000'),
    ('p0Ah', '+0005', '+0005', '+0005', '+0005'),
    ('p0Ai', '+0000', '+0000', '+0000', '+0000'),
    ('p0Aj', '+0001', '+0001', '+0001', '+0001'),
    ('p0Ak', '+0000', '+0000', '+0000', '+0000'),
    ('p0Al', '+0000', '+0000', '+0000', '+0000'),
    ('p0Am', '-0080', '-0080', '-0080', '-0080'),
    ('p0An', '+0000', '+0000', '+0000', '+0000'),
    ('p0Ao', '+0000', '+0000', '+0000', '+0000'),
    ('p0Ar', '+0000', '+0000', '+0000', '+0000'),
    ('p0As', '+0000', '+0000', '+0000', '+0000'),
    ('p0At', '+0000', '+0000', '+0000', '+0000'),
    ('p0Au', '+0000', '+0000', '+0000', '+0000'),
    ('p0Av', '+0100', '+0100', '+0100', '+0100'),
    ('p0Ay', '+0000', '+0001', '+0002', '+0003'),
    ('p0Az', '+0000', '+0000', '+0000', '+0000'))
INSERT INTO defaultValue (id, value)
SELECT 'p' || n || letter || substr(id, 4, 1),
       CASE k WHEN 0 THEN inA WHEN 1 THEN inB WHEN 2 THEN inC ELSE inD END
FROM pattern, input, template;

-- Input templates for inputs 1-4; a title is 32 characters (two lines of 16).
WITH input (n) AS (VALUES (1), (2), (3), (4))
INSERT INTO defaultValue (id, value)
SELECT 'i' || n || 'Fa', '+0050' FROM input
UNION ALL SELECT 'i' || n || 'Fc', printf('%-32s', 'INPUT' || n) FROM input
UNION ALL SELECT 'i' || n || 'Cd', '+0000' FROM input;

INSERT INTO defaultValue (id, value) VALUES
    ('o0Ba', '+0000');

-- Device memory: addresses 0000-000F, each line as the device sends it.
WITH address (n) AS (VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8), (9), (10), (11), (12), (13), (14), (15))
INSERT INTO directMemory (id, value)
SELECT printf('%04X', n), '#m1Mw+' || printf('%04X', n) || '00000000000000000000000000000000'
FROM address;

INSERT INTO userConfig (name, value) VALUES
    ('ipAddress', '127.0.0.1'),
    ('port', '10001'),
    ('protocolType', 'tcp'),
    ('serialPort', '/dev/ttyS0'),
    ('serialBaudrate', '9600'),
    ('isSocket', '1'),
    ('backupDataPath', ''),
    ('isDarkMode', '1');
