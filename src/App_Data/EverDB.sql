-- The site's database (SQLite), made by the start command when App_Data/EverDB.sqlite is missing.
-- Tables and columns as the Database First model (Models/EverDB.ssdl) names them.

CREATE TABLE Matches (
    match_id INTEGER PRIMARY KEY AUTOINCREMENT,
    team_one int NOT NULL,
    team_two int,
    team_one_score int,
    team_two_score int,
    venue nvarchar,
    duration int,
    match_type nvarchar,
    match_date datetime,
    match_description nvarchar
);

CREATE TABLE Players (
    player_id INTEGER PRIMARY KEY AUTOINCREMENT,
    name nvarchar,
    address nvarchar,
    match_position nvarchar,
    age int,
    is_fit bit,
    dominant_foot nvarchar,
    joining_date datetime,
    last_modified_date datetime,
    is_student bit,
    city nvarchar,
    club_position nvarchar,
    is_captain bit,
    left_date datetime,
    username nvarchar,
    password nvarchar,
    shirt_number int,
    cell_number nvarchar,
    profile_image nvarchar,
    created_date datetime,
    last_login_date datetime,
    last_logout_date datetime,
    role nvarchar,
    favorite_team nvarchar,
    favorite_player nvarchar,
    about_player nvarchar,
    birthday datetime
);

CREATE TABLE Teams (
    team_id INTEGER PRIMARY KEY AUTOINCREMENT,
    name nvarchar,
    city nvarchar,
    address nvarchar,
    google_map nvarchar,
    has_ground bit,
    contact_person nvarchar,
    contact_number nvarchar
);

CREATE TABLE Match_Scorer (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    player_id int NOT NULL,
    match_id int NOT NULL,
    score int NOT NULL,
    score_description nvarchar,
    assist_player_id int,
    FOREIGN KEY (match_id) REFERENCES Matches (match_id),
    FOREIGN KEY (player_id) REFERENCES Players (player_id)
);

CREATE TABLE Match_Defender (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    player_id int NOT NULL,
    match_id int NOT NULL,
    rating int NOT NULL,
    rate_description nvarchar,
    FOREIGN KEY (match_id) REFERENCES Matches (match_id),
    FOREIGN KEY (player_id) REFERENCES Players (player_id)
);

CREATE TABLE News (
    news_id INTEGER PRIMARY KEY AUTOINCREMENT,
    itemid int NOT NULL,
    headline nvarchar,
    arrival_datetime datetime,
    about_player_id int,
    record_sequence_number int,
    image_path nvarchar,
    posted_by nvarchar,
    audio_path nvarchar,
    video_path nvarchar,
    related_info_link nvarchar,
    last_modified_datetime datetime NOT NULL,
    last_modified_by int,
    status int NOT NULL,
    news_text nvarchar,
    FOREIGN KEY (about_player_id) REFERENCES Players (player_id)
);

CREATE TABLE Funds (
    fund_id INTEGER PRIMARY KEY AUTOINCREMENT,
    amount int NOT NULL,
    month int NOT NULL,
    year int NOT NULL,
    created_datetime datetime NOT NULL,
    last_modified_datetime datetime NOT NULL,
    created_by nvarchar,
    last_modified_by nvarchar,
    description nvarchar,
    status int NOT NULL
);

CREATE TABLE Match_Player (
    match_id int NOT NULL REFERENCES Matches (match_id),
    player_id int NOT NULL REFERENCES Players (player_id),
    PRIMARY KEY (match_id, player_id)
);

CREATE TABLE Player_Fund (
    player_id int NOT NULL REFERENCES Players (player_id),
    fund_id int NOT NULL REFERENCES Funds (fund_id),
    PRIMARY KEY (player_id, fund_id)
);

-- The club's own team: MatchController looks it up by name.
INSERT INTO Teams (name) VALUES ('EvriMex');
