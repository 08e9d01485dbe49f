// Stand-in for the Google Classroom service a teacher signs in to: the classes, their students with their answers, announcements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class GoogleClassroom
{
    public class Answer { public string subtopicId, time; public bool correct; }
    public class Student { public string id, name; public int grade; public List<Answer> answers = new List<Answer>(); }
    public class Announcement { public string id, title, body; }
    public class Course { public string id, name; public List<Student> students = new List<Student>(); public List<Announcement> announcements = new List<Announcement>(); }
    public class Account { public List<Course> courses = new List<Course>(); }

    static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    /// <summary>The signed-in teacher's account, kept in classroom.json in the data folder (none there: no classes).</summary>
    static string FilePath => Path.Combine(Application.persistentDataPath, "classroom.json");

    static Account Load() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Account>(File.ReadAllText(FilePath), Options) : new Account();

    /// <summary>The teacher's classes, id to name.</summary>
    public static void GetCourses(Action<Dictionary<string, string>> done) => done(Load().courses.ToDictionary(c => c.id, c => c.name));

    /// <summary>A class's students, id to name (an unknown class has none).</summary>
    public static void GetStudents(string courseId, Action<Dictionary<string, string>> done) =>
        done((Load().courses.FirstOrDefault(c => c.id == courseId)?.students ?? new List<Student>()).ToDictionary(s => s.id, s => s.name));

    /// <summary>A student's data: {"grade": n, "answers": [{"subtopicId", "correct", "time"}]}.</summary>
    public static void GetStudentData(string studentId, Action<Hashtable> done)
    {
        var student = Load().courses.SelectMany(c => c.students).FirstOrDefault(s => s.id == studentId);
        if (student == null) { done(null); return; }
        var answers = new ArrayList(student.answers.Select(a => new Hashtable { ["subtopicId"] = a.subtopicId, ["correct"] = a.correct, ["time"] = a.time }).ToList());
        done(new Hashtable { ["grade"] = student.grade, ["answers"] = answers });
    }

    /// <summary>Posts to a class; answers the new announcement's id, or null when the class is unknown or the text is empty.</summary>
    public static void PostAnnouncement(string courseId, string title, string body, Action<string> done)
    {
        var account = Load();
        var course = account.courses.FirstOrDefault(c => c.id == courseId);
        if (course == null || string.IsNullOrWhiteSpace(title + body)) { done(null); return; }
        var posted = new Announcement { id = courseId + "-" + (course.announcements.Count + 1), title = title, body = body };
        course.announcements.Add(posted);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(account, Options));
        done(posted.id);
    }
}
